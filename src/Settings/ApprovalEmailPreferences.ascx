<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="ApprovalEmailPreferences.ascx.cs" Inherits="ElreDor.Settings.ApprovalEmailPreferences" %>
<div class="card" style="max-width:640px">
    <div class="card-body">
        <p class="text-muted small">How approval requests reach you: one mail per request (Individual) or a digest.</p>
        <div class="mb-3">
            <label class="form-label fw-bold">Timesheet approvals</label>
            <asp:RadioButtonList ID="rblTimesheetMode" runat="server" RepeatDirection="Horizontal" CssClass="form-check-inline" CellPadding="4">
                <asp:ListItem Text="Individual" Value="Individual" Selected="True"></asp:ListItem>
                <asp:ListItem Text="Digest" Value="Digest"></asp:ListItem>
            </asp:RadioButtonList>
        </div>
        <div class="mb-3">
            <label class="form-label fw-bold">Expense approvals</label>
            <asp:RadioButtonList ID="rblExpensesMode" runat="server" RepeatDirection="Horizontal" CssClass="form-check-inline" CellPadding="4">
                <asp:ListItem Text="Individual" Value="Individual" Selected="True"></asp:ListItem>
                <asp:ListItem Text="Digest" Value="Digest"></asp:ListItem>
            </asp:RadioButtonList>
        </div>
        <asp:Button ID="btnSavePreferences" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSavePreferences_Click" />
    </div>
</div>
