<%@ Page Title="Audit Log" Language="C#" AutoEventWireup="true" CodeBehind="AuditLogViewer.aspx.cs" Inherits="ElreDor.Settings.AuditLogViewer" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Audit Log</h4>
        <div class="card mb-3">
            <div class="card-body">
                <div class="row g-2 align-items-end">
                    <div class="col-md-2"><label class="form-label">Tables</label><asp:ListBox ID="lstTableNames" runat="server" CssClass="form-select" SelectionMode="Multiple" Rows="3"></asp:ListBox></div>
                    <div class="col-md-2"><label class="form-label">Fields</label><asp:ListBox ID="lstFieldNames" runat="server" CssClass="form-select" SelectionMode="Multiple" Rows="3"></asp:ListBox></div>
                    <div class="col-md-2"><label class="form-label">Actions</label><asp:ListBox ID="lstActionTypes" runat="server" CssClass="form-select" SelectionMode="Multiple" Rows="3"></asp:ListBox></div>
                    <div class="col-md-2"><label class="form-label">By</label><asp:ListBox ID="lstActionBy" runat="server" CssClass="form-select" SelectionMode="Multiple" Rows="3"></asp:ListBox></div>
                    <div class="col-md-2"><label class="form-label">Search</label><asp:TextBox ID="txtSearch" runat="server" CssClass="form-control"></asp:TextBox></div>
                    <div class="col-md-2 d-flex gap-2">
                        <asp:Button ID="btnApplyFilters" runat="server" Text="Apply" CssClass="btn btn-primary" OnClick="btnApplyFilters_Click" />
                        <asp:Button ID="btnClearFilters" runat="server" Text="Clear" CssClass="btn btn-outline-secondary" OnClick="btnClearFilters_Click" />
                    </div>
                </div>
            </div>
        </div>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light"><tr><th>#</th><th>Table</th><th>Record</th><th>Field</th><th>Old value</th><th>New value</th><th>Action</th><th>By</th><th>When</th></tr></thead>
                <tbody>
                    <asp:Repeater ID="rptAuditLogs" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("AuditId") %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("TableName"))) %></td>
                                <td><%# Eval("RecordId") %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("FieldName"))) %></td>
                                <td class="text-break"><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("OldValue"))) %></td>
                                <td class="text-break"><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("NewValue"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("ActionType"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("ActionBy"))) %></td>
                                <td><%# Eval("ActionTime", "{0:MM/dd/yyyy HH:mm:ss}") %></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
    <script type="text/javascript">
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } });
    </script>
</asp:Content>
