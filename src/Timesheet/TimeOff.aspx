<%@ Page Title="Time Off" Language="C#" AutoEventWireup="true" CodeBehind="TimeOff.aspx.cs" Inherits="ElreDor.Timesheet.TimeOff" MasterPageFile="~/SiteMaster.Master" %>
<%@ Register Src="~/Timesheet/UserTimeOutRequest.ascx" TagPrefix="uc" TagName="UserTimeOutRequest" %>
<%@ Register Src="~/Timesheet/UserLeaveBalancesummary.ascx" TagPrefix="uc" TagName="UserLeaveBalancesummary" %>
<%@ Register Src="~/Timesheet/UserLeaveCalendar.ascx" TagPrefix="uc" TagName="UserLeaveCalendar" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4>Time Off</h4>
        <asp:HiddenField ID="hfActiveTab" runat="server" Value="#userperm" />
        <ul class="nav nav-tabs mb-3" id="timeOffTabs">
            <li class="nav-item"><a class="nav-link" data-bs-toggle="tab" href="#userperm">Request</a></li>
            <li class="nav-item"><a class="nav-link" data-bs-toggle="tab" href="#balance">Balances</a></li>
            <li class="nav-item"><a class="nav-link" data-bs-toggle="tab" href="#calendar">Team calendar</a></li>
        </ul>
        <div class="tab-content">
            <div class="tab-pane fade" id="userperm"><uc:UserTimeOutRequest ID="UserTimeOutRequest" runat="server" /></div>
            <div class="tab-pane fade" id="balance"><uc:UserLeaveBalancesummary ID="UserLeaveBalancesummary" runat="server" /></div>
            <div class="tab-pane fade" id="calendar"><uc:UserLeaveCalendar ID="UserLeaveCalendar" runat="server" /></div>
        </div>
    </div>
    <script>
        $(function () {
            var hf = $('#<%= hfActiveTab.ClientID %>'), tab = hf.val() || '#userperm';
            bootstrap.Tab.getOrCreateInstance($('#timeOffTabs a[href="' + tab + '"]')[0]).show();
            $('#timeOffTabs a').on('shown.bs.tab', function () { hf.val($(this).attr('href')); });
        });
    </script>
</asp:Content>
