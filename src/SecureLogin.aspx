<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SecureLogin.aspx.cs" Inherits="ElreDor.SecureLogin" %>
<!DOCTYPE html>
<html lang="en">
<head runat="server">
    <meta charset="utf-8" />
    <title>Signing in - ElreDor</title>
    <link href="/lib/bootstrap/dist/css/bootstrap.min.css" rel="stylesheet" />
    <link href="/lib/toastr/build/toastr.min.css" rel="stylesheet" />
    <script src="/lib/jquery/dist/jquery.min.js"></script>
    <script src="/lib/toastr/build/toastr.min.js"></script>
</head>
<body class="bg-light">
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server"></asp:ScriptManager>
        <asp:HiddenField ID="hfFingerprint" runat="server" />
        <div class="container py-5 text-center">
            <h3 class="mb-3">ElreDor</h3>
            <p>Checking your sign-in link...</p>
            <p><a href="/Login.aspx">Back to sign in</a></p>
        </div>
    </form>
</body>
</html>
