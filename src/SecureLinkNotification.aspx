<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="SecureLinkNotification.aspx.cs" Inherits="ElreDor.SecureLinkNotification" %>
<!DOCTYPE html>
<html lang="en">
<head runat="server">
    <meta charset="utf-8" />
    <title>Check your e-mail - ElreDor</title>
    <link href="/lib/bootstrap/dist/css/bootstrap.min.css" rel="stylesheet" />
</head>
<body class="bg-light">
    <form id="form1" runat="server">
        <div class="container py-5">
            <div class="card mx-auto shadow-sm" style="max-width: 520px;">
                <div class="card-body text-center">
                    <h4 class="card-title">Check your e-mail</h4>
                    <p>We have sent you a secure link. Open it within 15 minutes to continue.</p>
                    <% if (!string.IsNullOrEmpty(secureLoginLink)) { %><p><a href="<%= secureLoginLink %>">Continue</a></p><% } %>
                    <a href="/Login.aspx">Back to sign in</a>
                </div>
            </div>
        </div>
    </form>
</body>
</html>
