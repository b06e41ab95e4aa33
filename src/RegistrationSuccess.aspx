<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RegistrationSuccess.aspx.cs" Inherits="ElreDor.RegistrationSuccess" %>
<!DOCTYPE html>
<html lang="en">
<head runat="server">
    <meta charset="utf-8" />
    <title>Registration received - ElreDor</title>
    <link href="/lib/bootstrap/dist/css/bootstrap.min.css" rel="stylesheet" />
</head>
<body class="bg-light">
    <form id="form1" runat="server">
        <div class="container py-5">
            <div class="card mx-auto shadow-sm" style="max-width: 520px;">
                <div class="card-body text-center">
                    <h4 class="card-title">Registration received</h4>
                    <p>Thank you. An administrator will review your registration and assign you a role; you will be notified by e-mail.</p>
                    <a href="/Login.aspx">Back to sign in</a>
                </div>
            </div>
        </div>
    </form>
</body>
</html>
