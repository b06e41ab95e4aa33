<%@ Page Title="Expense Approvals" Language="C#" AutoEventWireup="true" CodeBehind="ExpenseApprovals.aspx.cs" Inherits="ElreDor.Timesheet.ExpenseApprovals" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Expense Approvals</h4>
        <div class="mb-3" style="max-width: 320px;">
            <label class="form-label" for="ddlTeam">Team</label>
            <asp:DropDownList ID="ddlTeam" runat="server" CssClass="form-select"></asp:DropDownList>
        </div>
        <p><a href="/Timesheet/ExpenseDetails.aspx">Open the expense approvals by period</a></p>
    </div>
</asp:Content>
