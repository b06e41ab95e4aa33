<%@ Page Title="Timesheet Reports" Language="C#" AutoEventWireup="true" CodeBehind="TimesheetReports.aspx.cs" Inherits="ElreDor.Timesheet.TimesheetReports" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4>Timesheet Reports</h4>
        <div class="row g-2 align-items-end mb-3">
            <div class="col-md-2"><label class="form-label small mb-0">Employees</label><asp:ListBox ID="ddlEmployeeFilterNew" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="4"></asp:ListBox></div>
            <div class="col-md-2"><label class="form-label small mb-0">Clients</label><asp:ListBox ID="ddlClientFilter" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="4"></asp:ListBox></div>
            <div class="col-md-2"><label class="form-label small mb-0">Tasks</label><asp:ListBox ID="ddlTaskFilterNew" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="4"></asp:ListBox></div>
            <div class="col-md-2"><label class="form-label small mb-0">Locations</label><asp:ListBox ID="ddlLocationFilter" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="4"></asp:ListBox></div>
            <div class="col-md-1"><label class="form-label small mb-0">From</label><asp:TextBox ID="txtFromDate" runat="server" TextMode="Date" CssClass="form-control form-control-sm"></asp:TextBox></div>
            <div class="col-md-1"><label class="form-label small mb-0">To</label><asp:TextBox ID="txtToDate" runat="server" TextMode="Date" CssClass="form-control form-control-sm"></asp:TextBox></div>
            <div class="col-md-2 d-flex gap-1">
                <asp:Button ID="btnApplyFilters" runat="server" Text="Apply" CssClass="btn btn-primary btn-sm" OnClick="btnApplyFilters_Click" />
                <asp:Button ID="btnResetFilters" runat="server" Text="Reset" CssClass="btn btn-outline-secondary btn-sm" OnClick="btnResetFilters_Click" />
            </div>
        </div>
        <div class="row g-2 mb-3 text-center">
            <div class="col"><div class="card"><div class="card-body py-2"><div class="small">Total hours</div><b><asp:Literal ID="litTotalHours" runat="server"></asp:Literal></b></div></div></div>
            <div class="col"><div class="card"><div class="card-body py-2"><div class="small">Entries</div><b><asp:Literal ID="litTotalEntries" runat="server"></asp:Literal></b></div></div></div>
            <div class="col"><div class="card"><div class="card-body py-2"><div class="small">Chargeable</div><b><asp:Literal ID="litChargeableHours" runat="server"></asp:Literal></b></div></div></div>
            <div class="col"><div class="card"><div class="card-body py-2"><div class="small">Non-chargeable</div><b><asp:Literal ID="litNonChargeableHours" runat="server"></asp:Literal></b></div></div></div>
            <div class="col"><div class="card"><div class="card-body py-2"><div class="small">Approved</div><b><asp:Literal ID="litApprovedEntries" runat="server"></asp:Literal></b></div></div></div>
            <div class="col"><div class="card"><div class="card-body py-2"><div class="small">Pending</div><b><asp:Literal ID="litPendingEntries" runat="server"></asp:Literal></b></div></div></div>
        </div>
        <div class="row g-2 mb-3">
            <div class="col-md-4"><canvas id="chartStatus" height="180"></canvas></div>
            <div class="col-md-4"><canvas id="chartClient" height="180"></canvas></div>
            <div class="col-md-4"><canvas id="chartTrend" height="180"></canvas></div>
        </div>
        <div class="d-flex gap-2 mb-2">
            <asp:HiddenField ID="hfExportFormat" runat="server" />
            <button type="button" class="btn btn-outline-success btn-sm" onclick="exportReport('excel')">Excel</button>
            <button type="button" class="btn btn-outline-success btn-sm" onclick="exportReport('csv')">CSV</button>
            <button type="button" class="btn btn-outline-success btn-sm" onclick="exportReport('word')">Word</button>
            <asp:Button ID="btnExportServer" runat="server" CssClass="d-none skip-loader" OnClick="btnExportServer_Click" />
        </div>
        <div class="table-responsive">
            <asp:GridView ID="gvTimesheetReport" runat="server" AutoGenerateColumns="false" CssClass="table table-sm table-bordered" EmptyDataText="No entries for these filters.">
                <Columns>
                    <asp:BoundField DataField="EmployeeName" HeaderText="Employee" />
                    <asp:BoundField DataField="ClientName" HeaderText="Client" />
                    <asp:BoundField DataField="TaskCategory" HeaderText="Category" />
                    <asp:BoundField DataField="TaskDescription" HeaderText="Task" />
                    <asp:BoundField DataField="TimeSheetDate" HeaderText="Date" DataFormatString="{0:MM/dd/yyyy}" />
                    <asp:BoundField DataField="Hours" HeaderText="Hours" />
                    <asp:BoundField DataField="Status" HeaderText="Status" />
                    <asp:BoundField DataField="ChargeableText" HeaderText="Chargeable" />
                    <asp:BoundField DataField="Description" HeaderText="Description" />
                </Columns>
            </asp:GridView>
        </div>
        <asp:Literal ID="litChartPayload" runat="server"></asp:Literal>
    </div>
    <script src="/lib/chart.js/dist/chart.umd.js"></script>
    <script>
        function exportReport(fmt) {
            document.getElementById('<%= hfExportFormat.ClientID %>').value = fmt;
            document.getElementById('<%= btnExportServer.ClientID %>').click();
        }
        $(function () {
            if (typeof hidePageLoader === 'function') hidePageLoader();
            var d = window.timesheetReportCharts; if (!d || !window.Chart) return;
            function bar(id, items, type) {
                var el = document.getElementById(id); if (!el || !items) return;
                new Chart(el, { type: type || 'bar', data: { labels: items.map(function (i) { return i.Label; }),
                    datasets: [{ label: 'Hours', data: items.map(function (i) { return i.Value; }) }] } });
            }
            bar('chartStatus', d.StatusBreakdown, 'doughnut'); bar('chartClient', d.ClientBreakdown); bar('chartTrend', d.DailyTrend, 'line');
        });
    </script>
</asp:Content>
