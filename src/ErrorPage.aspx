<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="ErrorPage.aspx.cs" Inherits="ElreDor.ErrorPage" %>
<!DOCTYPE html>
<html lang="en">
<head runat="server">
    <meta charset="utf-8" />
    <title>Error - ElreDor</title>
    <link href="/lib/bootstrap/dist/css/bootstrap.min.css" rel="stylesheet" />
</head>
<body class="bg-light">
    <div class="container py-5">
        <div class="card mx-auto shadow-sm" style="max-width: 520px;">
            <div class="card-body text-center">
                <h4 class="card-title">Something went wrong</h4>
                <p>The error has been logged. Please try again, or contact support if it persists.</p>
                <a class="btn btn-primary" href="/Dashboard/UserDashboard.aspx">Go to the dashboard</a>
                <a class="btn btn-link" href="/Login.aspx">Sign in</a>
            </div>
        </div>
    </div>
</body>
</html>
