<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SessionExpired.aspx.cs" Inherits="ElreDor.SessionExpired" %>
<!DOCTYPE html>
<html lang="en">
<head runat="server">
    <meta charset="utf-8" />
    <title>Session expired - ElreDor</title>
    <link href="/lib/bootstrap/dist/css/bootstrap.min.css" rel="stylesheet" />
</head>
<body class="bg-light">
    <div class="container py-5">
        <div class="card mx-auto shadow-sm" style="max-width: 520px;">
            <div class="card-body text-center">
                <h4 class="card-title">Your session has expired</h4>
                <p>Please sign in again.</p>
                <a class="btn btn-primary" href="/Login.aspx">Sign in</a>
            </div>
        </div>
    </div>
</body>
</html>
