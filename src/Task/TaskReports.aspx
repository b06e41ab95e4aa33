<%@ Page Title="Task Reports" Language="C#" AutoEventWireup="true" CodeBehind="TaskReports.aspx.cs" Inherits="ElreDor.Task.TaskReports" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <script src="/lib/chart.js/dist/chart.umd.js"></script>
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Task Reports</h4>
            <asp:Button ID="btnExportServer" runat="server" Text="Export to Excel" CssClass="btn btn-outline-success btn-sm" OnClick="btnExportServer_Click" OnClientClick="document.getElementById('hfExportFormat').value='excel';" />
        </div>
        <asp:HiddenField ID="hfExportFormat" runat="server" ClientIDMode="Static" />
        <div class="card mb-3"><div class="card-body row g-2 align-items-end">
            <div class="col-md-2"><label class="form-label">Assignee</label><asp:ListBox ID="ddlAssigneeFilter" runat="server" SelectionMode="Multiple" CssClass="form-select" Rows="4" /></div>
            <div class="col-md-2"><label class="form-label">Client</label><asp:ListBox ID="ddlClientFilter" runat="server" SelectionMode="Multiple" CssClass="form-select" Rows="4" /></div>
            <div class="col-md-2"><label class="form-label">Task</label><asp:ListBox ID="ddlCategoryFilter" runat="server" SelectionMode="Multiple" CssClass="form-select" Rows="4" /></div>
            <div class="col-md-2"><label class="form-label">Status</label><asp:ListBox ID="ddlStatusFilter" runat="server" SelectionMode="Multiple" CssClass="form-select" Rows="4" /></div>
            <div class="col-md-2"><label class="form-label">From</label><asp:TextBox ID="txtFromDate" runat="server" TextMode="Date" CssClass="form-control" />
                <label class="form-label mt-1">To</label><asp:TextBox ID="txtToDate" runat="server" TextMode="Date" CssClass="form-control" /></div>
            <div class="col-md-2 d-flex gap-2">
                <asp:Button ID="btnApplyFilters" runat="server" Text="Apply" CssClass="btn btn-primary" OnClick="btnApplyFilters_Click" />
                <asp:Button ID="btnResetFilters" runat="server" Text="Reset" CssClass="btn btn-outline-secondary" OnClick="btnResetFilters_Click" />
            </div>
        </div></div>
        <div class="row g-2 mb-3 text-center">
            <div class="col"><div class="card"><div class="card-body"><div class="small text-muted">Total</div><div class="fs-4" id="cntTotal"><asp:Literal ID="litTotalTasks" runat="server" /></div></div></div></div>
            <div class="col"><div class="card"><div class="card-body"><div class="small text-muted">Overdue</div><div class="fs-4 text-danger"><asp:Literal ID="litOverdue" runat="server" /></div></div></div></div>
            <div class="col"><div class="card"><div class="card-body"><div class="small text-muted">Due in 7 days</div><div class="fs-4"><asp:Literal ID="litDue7" runat="server" /></div></div></div></div>
            <div class="col"><div class="card"><div class="card-body"><div class="small text-muted">Due in 30 days</div><div class="fs-4"><asp:Literal ID="litDue30" runat="server" /></div></div></div></div>
            <div class="col"><div class="card"><div class="card-body"><div class="small text-muted">Later</div><div class="fs-4"><asp:Literal ID="litLater" runat="server" /></div></div></div></div>
            <div class="col"><div class="card"><div class="card-body"><div class="small text-muted">In progress</div><div class="fs-4"><asp:Literal ID="litInProgress" runat="server" /></div></div></div></div>
        </div>
        <div class="row g-3 mb-3">
            <div class="col-md-3"><canvas id="chartBuckets" height="200"></canvas></div>
            <div class="col-md-3"><canvas id="chartOverdue" height="200"></canvas></div>
            <div class="col-md-3"><canvas id="chartOnTime" height="200"></canvas></div>
            <div class="col-md-3"><canvas id="chartWorkload" height="200"></canvas></div>
        </div>
        <div class="table-responsive">
            <asp:GridView ID="gvTaskReport" runat="server" AutoGenerateColumns="true" CssClass="table table-striped table-bordered table-sm" EmptyDataText="No tasks match the filters." />
        </div>
        <asp:Literal ID="litChartPayload" runat="server" />
    </div>
    <script>
        window.__taskCharts = window.__taskCharts || {};
        window.__renderTaskCharts = function (p) {
            if (!window.Chart || !p) return;
            function draw(id, type, labels, values, title) {
                if (window.__taskCharts[id]) window.__taskCharts[id].destroy();
                var el = document.getElementById(id); if (!el) return;
                window.__taskCharts[id] = new Chart(el, { type: type, data: { labels: labels, datasets: [{ label: title, data: values }] }, options: { plugins: { title: { display: true, text: title } } } });
            }
            function lv(items) { items = items || []; return [items.map(function (i) { return i.Label; }), items.map(function (i) { return i.Value; })]; }
            draw('chartBuckets', 'doughnut', ['Overdue', '≤ 7 days', '≤ 30 days', 'Later'], p.BucketCounts || [], 'Deadlines');
            var a = lv(p.TopClientsOverdue); draw('chartOverdue', 'bar', a[0], a[1], 'Clients overdue');
            var b = lv(p.TopClientsOnTime); draw('chartOnTime', 'bar', b[0], b[1], 'Clients on time');
            var c = lv(p.WorkloadByAssignee); draw('chartWorkload', 'bar', c[0], c[1], 'Workload by assignee');
        };
        document.addEventListener('DOMContentLoaded', function () { if (window.taskReportCharts) window.__renderTaskCharts(window.taskReportCharts); });
    </script>
</asp:Content>
