<%@ Page Title="Leave Calendar" Language="C#" AutoEventWireup="true" CodeBehind="LeaveCalendar.aspx.cs" Inherits="ElreDor.Timesheet.LeaveCalendar" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4>Team Leave Calendar</h4>
        <div id="leaveTimeline"></div>
    </div>
    <script src="/Scripts/leave-calendar.js"></script>
    <script>$(function () { LeaveTimeline('leaveTimeline'); if (typeof hidePageLoader === 'function') hidePageLoader(); });</script>
</asp:Content>
