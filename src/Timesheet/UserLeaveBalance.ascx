<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="UserLeaveBalance.ascx.cs" Inherits="ElreDor.Timesheet.UserLeaveBalance" %>
<div class="d-flex align-items-center gap-2 mb-2">
    <asp:DropDownList ID="ddlYear1" runat="server" CssClass="form-select form-select-sm w-auto" AutoPostBack="true" OnSelectedIndexChanged="Filter_Changed"></asp:DropDownList>
    <asp:LinkButton ID="btnRefresh1" runat="server" CssClass="btn btn-outline-secondary btn-sm" OnClick="btnRefresh_Click">Refresh</asp:LinkButton>
</div>
<div class="table-responsive"><asp:Literal ID="litTableHtml1" runat="server"></asp:Literal></div>
