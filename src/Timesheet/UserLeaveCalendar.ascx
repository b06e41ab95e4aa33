<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="UserLeaveCalendar.ascx.cs" Inherits="ElreDor.Timesheet.UserLeaveCalendar" %>
<div class="row g-2 mb-2">
    <div class="col-md-4"><label class="form-label small mb-0">Employees</label><asp:ListBox ID="ddlProjectLead" runat="server" SelectionMode="Multiple" Rows="4" CssClass="form-select form-select-sm ulc-users"></asp:ListBox></div>
    <div class="col-md-3"><label class="form-label small mb-0">Locations</label><asp:ListBox ID="ddlLocation" runat="server" SelectionMode="Multiple" Rows="4" CssClass="form-select form-select-sm ulc-locations"></asp:ListBox></div>
</div>
<div id="userLeaveTimeline"></div>
<script src="/Scripts/leave-calendar.js"></script>
<script>
    $(function () {
        var tl = LeaveTimeline('userLeaveTimeline', {
            employeeIds: function () { return ($('.ulc-users').val() || []).map(function (v) { return parseInt(v, 10); }).filter(function (v) { return v > 0; }); },
            locationNames: function () { return $('.ulc-locations option:selected').map(function () { return $(this).text(); }).get().filter(function (t) { return $.trim(t); }); }
        });
        $('.ulc-users, .ulc-locations').on('change', function () { tl.reload(); });
    });
</script>
