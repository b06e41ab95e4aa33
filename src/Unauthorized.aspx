<%@ Page Language="C#" %>
<!DOCTYPE html>
<html lang="en">
<head>
    <meta charset="utf-8" />
    <title>Not allowed - ElreDor</title>
    <link href="/lib/bootstrap/dist/css/bootstrap.min.css" rel="stylesheet" />
</head>
<body class="bg-light">
    <div class="container py-5">
        <div class="card mx-auto shadow-sm" style="max-width: 520px;">
            <div class="card-body text-center">
                <h4 class="card-title">You are not allowed to open this page</h4>
                <a class="btn btn-primary" href="/Dashboard/UserDashboard.aspx">Go to the dashboard</a>
            </div>
        </div>
    </div>
</body>
</html>
