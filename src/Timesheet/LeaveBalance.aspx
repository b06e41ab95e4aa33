<%@ Page Title="Leave Balance" Language="C#" AutoEventWireup="true" CodeBehind="LeaveBalance.aspx.cs" Inherits="ElreDor.Timesheet.LeaveBalance" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex align-items-center gap-2 mb-2">
            <h4 class="mb-0">Time off balances</h4>
            <asp:DropDownList ID="ddlYear1" runat="server" CssClass="form-select form-select-sm w-auto" AutoPostBack="true" OnSelectedIndexChanged="Filter_Changed"></asp:DropDownList>
            <asp:LinkButton runat="server" CssClass="btn btn-outline-secondary btn-sm" OnClick="btnRefresh_Click">Refresh</asp:LinkButton>
        </div>
        <div class="table-responsive"><asp:Literal ID="litTableHtml1" runat="server"></asp:Literal></div>
    </div>
    <script>$(function () { if (typeof hidePageLoader === 'function') hidePageLoader(); });</script>
</asp:Content>
