<%@ Page Title="Timesheet Reminders" Language="C#" AutoEventWireup="true" CodeBehind="TimeSheetEmailReminder.aspx.cs" Inherits="ElreDor.Timesheet.TimeSheetEmailReminder" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-3">
        <h4>Timesheet and expense reminders</h4>
        <p class="text-muted small">Sends the reminder e-mails waiting in the queue, or a summary of the previous half-month.</p>
        <div class="d-flex flex-wrap gap-2 mb-3">
            <asp:Button ID="btnSendEmail" runat="server" Text="Send timesheet reminders" CssClass="btn btn-primary" OnClick="btnSendEmailClick" />
            <asp:Button ID="btnSendExceptionEmail" runat="server" Text="Send expense reminders" CssClass="btn btn-primary" OnClick="btnSendExceptionEmailClick" />
        </div>
        <label class="form-label">Summary recipients (comma or semicolon separated)</label>
        <asp:TextBox ID="txtTimesheetSummaryRecipients" runat="server" CssClass="form-control mb-2"></asp:TextBox>
        <asp:Button ID="btnSendNotSubmittedSummary" runat="server" Text="Send not-submitted summary" CssClass="btn btn-outline-primary" OnClick="btnSendNotSubmittedSummaryClick" />
    </div>
    <script>$(function () { if (typeof hidePageLoader === 'function') hidePageLoader(); });</script>
</asp:Content>
