<%@ Page Title="Error Log" Language="C#" AutoEventWireup="true" CodeBehind="ErrorLogViewer.aspx.cs" Inherits="ElreDor.Settings.ErrorLogViewer" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Error Log</h4>
        <div class="card mb-3">
            <div class="card-body">
                <div class="row g-2 align-items-end">
                    <div class="col-md-2"><label class="form-label">From</label><asp:TextBox ID="txtStartDate" runat="server" CssClass="form-control" TextMode="Date"></asp:TextBox></div>
                    <div class="col-md-2"><label class="form-label">To</label><asp:TextBox ID="txtEndDate" runat="server" CssClass="form-control" TextMode="Date"></asp:TextBox></div>
                    <div class="col-md-3"><label class="form-label">Users</label><asp:ListBox ID="lstUsers" runat="server" CssClass="form-select" SelectionMode="Multiple" Rows="3"></asp:ListBox></div>
                    <div class="col-md-3"><label class="form-label">Search</label><asp:TextBox ID="txtSearch" runat="server" CssClass="form-control"></asp:TextBox></div>
                    <div class="col-md-2 d-flex gap-2">
                        <asp:Button ID="btnApplyFilters" runat="server" Text="Apply" CssClass="btn btn-primary" OnClick="btnApplyFilters_Click" />
                        <asp:Button ID="btnClearFilters" runat="server" Text="Clear" CssClass="btn btn-outline-secondary" OnClick="btnClearFilters_Click" />
                    </div>
                </div>
            </div>
        </div>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light"><tr><th style="width:160px">Date</th><th>User</th><th>Message</th><th>Stack trace</th></tr></thead>
                <tbody>
                    <asp:Repeater ID="rptErrorLogs" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("ErrorDate", "{0:MM/dd/yyyy HH:mm:ss}") %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("UserName"))) %></td>
                                <td class="text-break"><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("ErrorMessage"))) %></td>
                                <td><details><summary class="small">show</summary><pre class="small mb-0" style="white-space:pre-wrap"><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("StackTrace"))) %></pre></details></td>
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
