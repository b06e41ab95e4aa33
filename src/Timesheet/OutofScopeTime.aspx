<%@ Page Title="Out of Scope Time" Language="C#" AutoEventWireup="true" CodeBehind="OutofScopeTime.aspx.cs" Inherits="ElreDor.Timesheet.OutofScopeTime" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <style>
        .status { padding: 2px 8px; border-radius: 10px; font-size: 12px; }
        .stat-warning { background: #fff3cd; } .stat-success { background: #d1e7dd; } .stat-info { background: #cff4fc; } .stat-default { background: #e2e3e5; }
    </style>
    <div class="container-fluid py-3">
        <h4>Out of Scope Time</h4>
        <asp:HiddenField ID="hfActiveTab" runat="server" />
        <div class="d-flex flex-wrap align-items-end gap-2 mb-2">
            <div>
                <label class="form-label small mb-0">Period</label>
                <asp:DropDownList ID="ddlDateRange" runat="server" CssClass="form-select form-select-sm"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="rfvDateRange" runat="server" ControlToValidate="ddlDateRange" InitialValue="0" ErrorMessage="Select a period" CssClass="text-danger small" Display="Dynamic" ValidationGroup="filter"></asp:RequiredFieldValidator>
            </div>
            <asp:Button ID="btnFilter" runat="server" Text="Filter" CssClass="btn btn-primary btn-sm" OnClick="btnFilter_Click" ValidationGroup="filter" />
            <asp:Button ID="btn_ApproveAll" runat="server" Text="Export .xls" CssClass="btn btn-success btn-sm skip-loader" OnClick="btn_ApproveAll_Click" />
        </div>
        <asp:GridView ID="gvExport" runat="server" Visible="false"></asp:GridView>
        <table class="table table-sm table-bordered align-middle">
            <thead class="table-light"><tr><th>Employee</th><th>Period</th><th>Manager</th><th>Working hrs</th><th>Non-working hrs</th><th>Status</th></tr></thead>
            <tbody>
            <asp:Repeater ID="RepeaterMerged" runat="server" OnItemDataBound="RepeaterArchive_ItemDataBound">
                <ItemTemplate>
                    <tr><td><a href='<%# "/Timesheet/AccountantTimesheetDetail.aspx?EmployeeID=" + HttpUtility.UrlEncode(Eval("User_Id").ToString()) + "&UserName=" + HttpUtility.UrlEncode(Eval("EmployeeID").ToString()) + "&UserEmail=" + HttpUtility.UrlEncode(Eval("email_id").ToString()) + "&DateRange=" + HttpUtility.UrlEncode(Eval("Timings").ToString()) + "&Status=" + HttpUtility.UrlEncode(Eval("Status").ToString()) + "&Timings=" + HttpUtility.UrlEncode(Eval("Timings").ToString()) + "&TotalWorkingHours=" + Eval("TotalWorkingHours") + "&TotalNonWorkingHours=" + Eval("TotalNonWorkingHours") + "&TotalExpenseClaim=" + Eval("TotalExpenseClaim") %>'><%# Eval("EmployeeID") %></a></td>
                        <td><%# Eval("Timings") %></td><td><%# Eval("TeamManager") %></td>
                        <td><%# Eval("TotalWorkingHours") %></td><td><%# Eval("TotalNonWorkingHours") %></td>
                        <td><span class='<%# Eval("CssClass") %>'><%# Eval("Status") %></span></td></tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
    </div>
    <script>$(function () { if (typeof hidePageLoader === 'function') hidePageLoader(); });</script>
</asp:Content>
