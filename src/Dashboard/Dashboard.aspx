<%@ Page Title="Admin dashboard" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="../Dashboard1.aspx.cs" Inherits="ElreDor.Dashboard1" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Literal ID="jsonLiteral" runat="server"></asp:Literal>
    <div class="d-flex justify-content-between align-items-center mb-3">
        <h4 class="mb-0">Admin dashboard</h4>
        <button type="button" class="btn btn-sm btn-outline-secondary" data-bs-toggle="modal" data-bs-target="#widgetModal"><i class="fa fa-th-large"></i> Customize</button>
    </div>
    <div class="row g-3" id="widgetGrid">
        <div class="col-md-4" data-widget="clients-card"><div class="card h-100"><div class="card-header">Clients</div><div class="card-body">
            Total <asp:Label ID="lblClientTotal" runat="server" CssClass="fw-bold">0</asp:Label> &middot; last month <asp:Label ID="lblClientLastMonth" runat="server" CssClass="fw-bold">0</asp:Label> &middot; today <asp:Label ID="lblClientToday" runat="server" CssClass="fw-bold">0</asp:Label>
        </div></div></div>
        <div class="col-md-4" data-widget="entities-card"><div class="card h-100"><div class="card-header">Entities</div><div class="card-body">
            Total <asp:Label ID="lblEntityTotal" runat="server" CssClass="fw-bold">0</asp:Label> &middot; last month <asp:Label ID="lblEntitylastMonth" runat="server" CssClass="fw-bold">0</asp:Label> &middot; today <asp:Label ID="lblEntityToday" runat="server" CssClass="fw-bold">0</asp:Label>
        </div></div></div>
        <div class="col-md-4" data-widget="monthly-task-report"><div class="card h-100"><div class="card-header">Current monthly task report</div><div class="card-body small">
            Open <asp:Label ID="lblMonthlyOpen" runat="server" CssClass="fw-bold">0</asp:Label> &middot; Pending <asp:Label ID="lblMonthlyPending" runat="server" CssClass="fw-bold">0</asp:Label> &middot; In progress <asp:Label ID="lblMonthlyInProgress" runat="server" CssClass="fw-bold">0</asp:Label> &middot; On hold <asp:Label ID="lblMonthlyOnHold" runat="server" CssClass="fw-bold">0</asp:Label> &middot; Closed <asp:Label ID="lblMonthlyClosed" runat="server" CssClass="fw-bold">0</asp:Label>
        </div></div></div>
        <div class="col-md-6" data-widget="client-distribution"><div class="card h-100"><div class="card-header">Client service distribution</div><div class="card-body"><canvas id="chartServices" height="200"></canvas></div></div></div>
        <div class="col-md-6" data-widget="client-additions"><div class="card h-100"><div class="card-header">Cumulative client additions</div><div class="card-body"><canvas id="chartClients" height="200"></canvas></div></div></div>
        <div class="col-md-4" data-widget="timesheet-top-clients"><div class="card h-100"><div class="card-header">Timesheet - top clients by hours</div><div class="card-body"><canvas id="chartTsClients" height="200"></canvas></div></div></div>
        <div class="col-md-4" data-widget="timesheet-task-category"><div class="card h-100"><div class="card-header">Timesheet - task category mix</div><div class="card-body"><canvas id="chartTsCategories" height="200"></canvas></div></div></div>
        <div class="col-md-4" data-widget="timesheet-daily-trend"><div class="card h-100"><div class="card-header">Timesheet - daily hours</div><div class="card-body"><canvas id="chartTsTrend" height="200"></canvas></div></div></div>
        <div class="col-md-4" data-widget="expense-top-projects"><div class="card h-100"><div class="card-header">Expense - top projects</div><div class="card-body"><canvas id="chartExProjects" height="200"></canvas></div></div></div>
        <div class="col-md-4" data-widget="expense-category-mix"><div class="card h-100"><div class="card-header">Expense - category mix</div><div class="card-body"><canvas id="chartExCategories" height="200"></canvas></div></div></div>
        <div class="col-md-4" data-widget="expense-daily-trend"><div class="card h-100"><div class="card-header">Expense - daily trend</div><div class="card-body"><canvas id="chartExTrend" height="200"></canvas></div></div></div>
        <div class="col-md-12" data-widget="top-projects-table"><div class="card h-100"><div class="card-header">Top 5 assigned projects</div><div class="card-body p-0">
            <table class="table table-sm mb-0">
                <thead><tr><th>Project</th><th>Client</th><th>Entity</th><th>Service</th><th>Lead</th><th>Assigned to</th><th>Tier</th><th>Deadline</th></tr></thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr><td><%# Eval("ProjectName") %></td><td><%# Eval("Client") %></td><td><%# Eval("Entity") %></td><td><%# Eval("Service") %></td><td><%# Eval("ProjectLead") %></td><td><%# Eval("AssignUser") %></td><td><%# Eval("TierLevel") %></td><td><%# Eval("Deadline", "{0:MM/dd/yyyy}") %></td></tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div></div></div>
        <div class="col-md-12" data-widget="task-deadline-overview"><div class="card h-100"><div class="card-header">Aging report</div><div class="card-body">
            <div id="agingCounts" class="mb-2 small"></div>
            <table class="table table-sm mb-0"><thead><tr><th>Client</th><th>Entity</th><th>Task</th><th>Category</th><th>Assigned to</th><th>Status</th><th>Deadline</th><th>Days</th></tr></thead><tbody id="agingRows"></tbody></table>
        </div></div></div>
        <div class="col-md-6" data-widget="announcements"><div class="card h-100"><div class="card-header">Announcements</div><div class="card-body"><div id="exampleAccordion" runat="server"></div></div></div></div>
        <div class="col-md-6" data-widget="notifications"><div class="card h-100"><div class="card-header">Notifications</div><div class="card-body"><div id="NotificationAccordion" runat="server"></div></div></div></div>
    </div>

    <div class="modal fade" id="widgetModal" tabindex="-1" aria-hidden="true">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Dashboard widgets</h5><button type="button" class="btn-close" data-bs-dismiss="modal" aria-label="Close"></button></div>
            <div class="modal-body"><ul id="widgetList" class="list-group"></ul></div>
            <div class="modal-footer"><button type="button" class="btn btn-primary" id="btnSaveWidgets">Save layout</button></div>
        </div></div>
    </div>

    <script src="/lib/chart.js/dist/chart.umd.js"></script>
    <script>
        (function () {
            function call(method, data, done) {
                return $.ajax({ type: 'POST', url: '/Dashboard/Dashboard.aspx/' + method, data: JSON.stringify(data || {}), contentType: 'application/json; charset=utf-8', dataType: 'json' })
                    .done(function (r) { done(r.d); })
                    .fail(function () { toastr.error('Could not load ' + method + '.'); });
            }
            function chart(id, type, labels, values, label) {
                var el = document.getElementById(id); if (!el || !window.Chart) { return; }
                new Chart(el, { type: type, data: { labels: labels, datasets: [{ label: label || '', data: values }] }, options: { plugins: { legend: { display: type === 'doughnut' || type === 'pie' } } } });
            }
            function items(list, id, type, label) { list = list || []; chart(id, type, list.map(function (x) { return x.Label; }), list.map(function (x) { return x.Value; }), label); }

            if (window.projectsByService) {
                chart('chartServices', 'doughnut', projectsByService.map(function (x) { return x.Service; }), projectsByService.map(function (x) { return x.Count; }));
            }
            call('GetClientChartData', {}, function (rows) {
                var total = 0;
                chart('chartClients', 'line', rows.map(function (r) { return r.Year; }), rows.map(function (r) { total += r.Count; return total; }), 'Clients');
            });
            call('GetDashboardReportCharts', {}, function (d) {
                items(d.TimeSheetTopClients, 'chartTsClients', 'bar', 'Hours');
                items(d.TimeSheetTaskCategories, 'chartTsCategories', 'doughnut');
                items(d.TimeSheetDailyTrend, 'chartTsTrend', 'line', 'Hours');
                items(d.ExpenseTopProjects, 'chartExProjects', 'bar', 'Amount');
                items(d.ExpenseCategories, 'chartExCategories', 'doughnut');
                items(d.ExpenseDailyTrend, 'chartExTrend', 'line', 'Amount');
            });
            call('GetTaskDeadlineOverview', {}, function (d) {
                $('#agingCounts').text('As of ' + d.AsOfDate + ': overdue ' + d.OverdueCount + ', due in 7 days ' + d.DueIn7DaysCount + ', due in 30 days ' + d.DueIn30DaysCount + ', later ' + d.FutureCount);
                var body = $('#agingRows').empty();
                (d.Items || []).forEach(function (r) {
                    var tr = $('<tr>');
                    [r.Client, r.Entity, r.TaskDescription, r.TaskCategory, r.UserName, r.InternalStatus, r.Deadline, r.DaysRemaining].forEach(function (v) { tr.append($('<td>').text(v)); });
                    body.append(tr);
                });
            });

            // Widget layout: order and visibility per user.
            var widgets = [];
            function applyLayout() {
                var grid = $('#widgetGrid');
                widgets.slice().sort(function (a, b) { return a.SortOrder - b.SortOrder; }).forEach(function (w) {
                    var el = grid.children('[data-widget="' + w.Key + '"]');
                    el.toggle(!!w.IsVisible); grid.append(el);
                });
            }
            function renderList() {
                var list = $('#widgetList').empty();
                widgets.slice().sort(function (a, b) { return a.SortOrder - b.SortOrder; }).forEach(function (w) {
                    var li = $('<li class="list-group-item d-flex align-items-center gap-2">').attr('data-key', w.Key);
                    li.append($('<input type="checkbox" class="form-check-input">').prop('checked', !!w.IsVisible));
                    li.append($('<span class="flex-grow-1">').text(w.Title || w.Key));
                    li.append('<button type="button" class="btn btn-sm btn-light up">&uarr;</button><button type="button" class="btn btn-sm btn-light down">&darr;</button>');
                    list.append(li);
                });
            }
            $('#widgetList').on('click', '.up', function () { var li = $(this).closest('li'); li.prev().before(li); })
                .on('click', '.down', function () { var li = $(this).closest('li'); li.next().after(li); });
            $('#btnSaveWidgets').on('click', function () {
                var payload = $('#widgetList li').map(function (i) {
                    var key = $(this).attr('data-key');
                    var w = widgets.filter(function (x) { return x.Key === key; })[0] || {};
                    w.SortOrder = i + 1; w.IsVisible = $(this).find('input').prop('checked');
                    return { Key: key, SortOrder: w.SortOrder, IsVisible: w.IsVisible, ConfigJson: w.ConfigJson || null };
                }).get();
                call('SaveDashboardWidgets', { widgets: payload }, function (ok) {
                    if (ok) { toastr.success('Dashboard layout saved.'); applyLayout(); bootstrap.Modal.getOrCreateInstance(document.getElementById('widgetModal')).hide(); }
                    else { toastr.error('Could not save the layout.'); }
                });
            });
            call('GetDashboardWidgets', {}, function (list) { widgets = list || []; applyLayout(); renderList(); });
        })();
    </script>
</asp:Content>
