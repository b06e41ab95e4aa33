<%@ Page Title="Expense Reports" Language="C#" AutoEventWireup="true" CodeBehind="ExpenseReports.aspx.cs" Inherits="ElreDor.Timesheet.ExpenseReports" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>
<%@ Register TagPrefix="stub" Namespace="ElreDor.Stubs" Assembly="ElreDor" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3 flex-wrap gap-2">
            <h4 class="mb-0">Expense Reports</h4>
            <div class="btn-group btn-group-sm">
                <button type="button" class="btn btn-outline-success" id="btnExportExcelClient" onclick="exportReport('excel');"><i class="fa fa-file-excel-o"></i> Excel</button>
                <button type="button" class="btn btn-outline-secondary" id="btnExportCsvClient" onclick="exportReport('csv');"><i class="fa fa-file-text-o"></i> CSV</button>
                <button type="button" class="btn btn-outline-primary" id="btnExportWordClient" onclick="exportReport('word');"><i class="fa fa-file-word-o"></i> Word</button>
            </div>
        </div>
        <asp:HiddenField ID="hfExportFormat" runat="server" />
        <asp:Button ID="btnExportServer" runat="server" CssClass="d-none" OnClick="btnExportServer_Click" />

        <div class="card mb-3"><div class="card-body">
            <div class="row g-2">
                <div class="col-md-3">
                    <label class="form-label small" for="ddlEmployeeFilterNew">Employees</label>
                    <asp:ListBox ID="ddlEmployeeFilterNew" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="5"></asp:ListBox>
                </div>
                <div class="col-md-3">
                    <label class="form-label small" for="ddlClientFilter">Projects</label>
                    <asp:ListBox ID="ddlClientFilter" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="5"></asp:ListBox>
                </div>
                <div class="col-md-2">
                    <label class="form-label small" for="ddlTaskFilterNew">Categories</label>
                    <asp:ListBox ID="ddlTaskFilterNew" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="5"></asp:ListBox>
                </div>
                <div class="col-md-2">
                    <label class="form-label small" for="ddlLocationFilter">Currency</label>
                    <asp:ListBox ID="ddlLocationFilter" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="5"></asp:ListBox>
                </div>
                <div class="col-md-2">
                    <label class="form-label small" for="txtFromDate">From</label>
                    <stub:Html5TextBox ID="txtFromDate" runat="server" TextMode="Date" CssClass="form-control form-control-sm"></stub:Html5TextBox>
                    <label class="form-label small mt-1" for="txtToDate">To</label>
                    <stub:Html5TextBox ID="txtToDate" runat="server" TextMode="Date" CssClass="form-control form-control-sm"></stub:Html5TextBox>
                </div>
            </div>
            <div class="mt-2 d-flex gap-2">
                <asp:Button ID="btnApplyFilters" runat="server" Text="Apply" CssClass="btn btn-primary btn-sm" OnClick="btnApplyFilters_Click" />
                <asp:Button ID="btnResetFilters" runat="server" Text="Reset" CssClass="btn btn-outline-secondary btn-sm" OnClick="btnResetFilters_Click" />
            </div>
        </div></div>

        <div class="row g-3 mb-3">
            <div class="col-md-3"><div class="card h-100"><div class="card-body"><h6 class="card-title">By category</h6><canvas id="chartCategory" height="200"></canvas></div></div></div>
            <div class="col-md-3"><div class="card h-100"><div class="card-body"><h6 class="card-title">By project</h6><canvas id="chartProject" height="200"></canvas></div></div></div>
            <div class="col-md-3"><div class="card h-100"><div class="card-body"><h6 class="card-title">By currency</h6><canvas id="chartCurrency" height="200"></canvas></div></div></div>
            <div class="col-md-3"><div class="card h-100"><div class="card-body"><h6 class="card-title">Daily trend</h6><canvas id="chartTrend" height="200"></canvas></div></div></div>
        </div>

        <div class="table-responsive">
            <asp:GridView ID="gvExpenseReport" runat="server" AutoGenerateColumns="false" CssClass="table table-sm table-striped" GridLines="None" EmptyDataText="No expenses match the filters.">
                <Columns>
                    <asp:BoundField DataField="ExpenseDate" HeaderText="Date" DataFormatString="{0:yyyy-MM-dd}" />
                    <asp:BoundField DataField="EmployeeName" HeaderText="Employee" />
                    <asp:BoundField DataField="Project" HeaderText="Project" />
                    <asp:BoundField DataField="CategoryDescription" HeaderText="Category" />
                    <asp:BoundField DataField="TotalExpenseAmount" HeaderText="Amount" DataFormatString="{0:N2}" ItemStyle-CssClass="text-end" />
                    <asp:BoundField DataField="Currency" HeaderText="Currency" />
                    <asp:BoundField DataField="Expense By" HeaderText="Paid by" />
                    <asp:BoundField DataField="Status" HeaderText="Status" />
                    <asp:BoundField DataField="Remarks" HeaderText="Remarks" />
                </Columns>
            </asp:GridView>
        </div>
        <asp:Literal ID="litChartPayload" runat="server"></asp:Literal>
    </div>
    <script src="/lib/chart.js/dist/chart.umd.js"></script>
    <script>
        function exportReport(format) {
            $('#hfExportFormat').val(format);
            $('#btnExportServer').click();
        }
        $(function () {
            var data = window.expenseReportCharts;
            if (!data || typeof Chart === 'undefined') { return; }
            function pie(id, items) {
                new Chart(document.getElementById(id), {
                    type: 'doughnut',
                    data: { labels: items.map(function (i) { return i.Label; }), datasets: [{ data: items.map(function (i) { return i.Value; }) }] },
                    options: { plugins: { legend: { position: 'bottom' } } }
                });
            }
            pie('chartCategory', data.StatusBreakdown || []);
            pie('chartProject', data.ProjectBreakdown || []);
            pie('chartCurrency', data.CurrencyBreakdown || []);
            var trend = data.DailyTrend || [];
            new Chart(document.getElementById('chartTrend'), {
                type: 'bar',
                data: { labels: trend.map(function (p) { return p.Label; }), datasets: [{ label: 'Amount', data: trend.map(function (p) { return p.Value; }) }] },
                options: {
                    plugins: { legend: { display: false }, tooltip: { callbacks: { afterBody: function (ctx) {
                        var p = trend[ctx[0].dataIndex];
                        return (p.Employees || []).map(function (e) { return e.Name + ': ' + e.Amount; });
                    } } } }
                }
            });
        });
    </script>
</asp:Content>
