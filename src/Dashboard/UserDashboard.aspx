<%@ Page Title="Dashboard" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="../UserDashboard.aspx.cs" Inherits="ElreDor.UserDashboard" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h4 class="mb-3">My dashboard</h4>
    <div class="row g-3 mb-3 text-center">
        <div class="col-6 col-md-2"><div class="card"><div class="card-body"><div class="small text-muted">Total</div><asp:Label ID="lblTotaltask" runat="server" CssClass="fs-4">0</asp:Label></div></div></div>
        <div class="col-6 col-md-2"><div class="card"><div class="card-body"><div class="small text-muted">Open</div><asp:Label ID="lblOpentask" runat="server" CssClass="fs-4">0</asp:Label></div></div></div>
        <div class="col-6 col-md-2"><div class="card"><div class="card-body"><div class="small text-muted">Pending</div><asp:Label ID="lblPendingtask" runat="server" CssClass="fs-4">0</asp:Label></div></div></div>
        <div class="col-6 col-md-2"><div class="card"><div class="card-body"><div class="small text-muted">In Progress</div><asp:Label ID="lblInProgresstask" runat="server" CssClass="fs-4">0</asp:Label></div></div></div>
        <div class="col-6 col-md-2"><div class="card"><div class="card-body"><div class="small text-muted">On Hold</div><asp:Label ID="lblOnHoldtask" runat="server" CssClass="fs-4">0</asp:Label></div></div></div>
        <div class="col-6 col-md-2"><div class="card"><div class="card-body"><div class="small text-muted">Closed</div><asp:Label ID="lblClosedtask" runat="server" CssClass="fs-4">0</asp:Label></div></div></div>
    </div>
    <div class="row g-3 mb-3">
        <div class="col-md-6"><div class="card h-100"><div class="card-header">My tasks by category</div><div class="card-body"><canvas id="taskDonut" height="220"></canvas></div></div></div>
        <div class="col-md-6"><div class="card h-100"><div class="card-header">My tasks by client</div><div class="card-body"><canvas id="taskBar" height="220"></canvas></div></div></div>
    </div>
    <div class="row g-3 mb-3">
        <div class="col-md-7">
            <div class="card mb-3">
                <div class="card-header">My tasks</div>
                <div class="card-body p-0">
                    <table class="table table-sm mb-0">
                        <thead><tr><th>Client</th><th>Entity</th><th>Category</th><th>Task</th><th>Deadline</th><th>Status</th></tr></thead>
                        <tbody>
                            <asp:Repeater ID="Repeater1" runat="server">
                                <ItemTemplate>
                                    <tr><td><%# Eval("Client") %></td><td><%# Eval("Entity") %></td><td><%# Eval("TaskCategory") %></td><td><%# Eval("TaskDescription") %></td><td><%# Eval("Deadline", "{0:MM/dd/yyyy}") %></td><td><%# Eval("InternalStatus") %></td></tr>
                                </ItemTemplate>
                            </asp:Repeater>
                        </tbody>
                    </table>
                </div>
            </div>
            <asp:Panel ID="pnlLeadCo" runat="server" CssClass="card" Visible="false">
                <div class="card-header">My team's tasks</div>
                <div class="card-body p-0">
                    <table class="table table-sm mb-0">
                        <thead><tr><th>Client</th><th>Task</th><th>Assigned to</th><th>Deadline</th><th>Status</th></tr></thead>
                        <tbody>
                            <asp:Repeater ID="Repeater2" runat="server">
                                <ItemTemplate>
                                    <tr><td><%# Eval("Client") %></td><td><%# Eval("TaskDescription") %></td><td><%# Eval("AssignUser") %></td><td><%# Eval("Deadline", "{0:MM/dd/yyyy}") %></td><td><%# Eval("InternalStatus") %></td></tr>
                                </ItemTemplate>
                            </asp:Repeater>
                        </tbody>
                    </table>
                </div>
            </asp:Panel>
        </div>
        <div class="col-md-5">
            <div class="card mb-3"><div class="card-header">Announcements</div><div class="card-body"><div id="exampleAccordion" runat="server"></div></div></div>
            <div class="card"><div class="card-header">Notifications</div><div class="card-body"><div id="NotificationAccordion" runat="server"></div></div></div>
        </div>
    </div>
    <script src="/lib/chart.js/dist/chart.umd.js"></script>
    <script>
        (function () {
            function call(method, done) {
                $.ajax({ type: 'POST', url: '/Dashboard/UserDashboard.aspx/' + method, data: '{}', contentType: 'application/json; charset=utf-8', dataType: 'json' })
                    .done(function (r) { done(r.d || []); })
                    .fail(function () { toastr.error('Could not load the chart.'); });
            }
            call('GetUserDashboardDount', function (rows) {
                new Chart(document.getElementById('taskDonut'), { type: 'doughnut', data: { labels: rows.map(function (r) { return r.Category; }), datasets: [{ data: rows.map(function (r) { return r.Count; }) }] } });
            });
            call('GetDashboardBarData', function (rows) {
                new Chart(document.getElementById('taskBar'), { type: 'bar', data: { labels: rows.map(function (r) { return r.ClientName; }), datasets: [{ label: 'Tasks', data: rows.map(function (r) { return r.TaskCount; }) }] }, options: { plugins: { legend: { display: false } } } });
            });
        })();
    </script>
</asp:Content>
