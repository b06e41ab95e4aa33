<%@ Page Title="Availability Calendar" Language="C#" AutoEventWireup="true" CodeBehind="UserCalendar.aspx.cs" Inherits="ElreDor.Calendar.UserCalendar" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4>Availability of <span id="step2" runat="server"></span></h4>
        <span id="step3" runat="server" class="d-none"></span>
        <div id="availabilityCalendar"></div>
    </div>
    <script src="/Scripts/month-calendar.js"></script>
    <script>
        $(function () {
            var items = [], cal = MonthCalendar('availabilityCalendar', function () { return items; });
            var userId = parseInt(new URLSearchParams(window.location.search).get('Userid') || '0', 10);
            $.ajax({ type: 'POST', url: '/Calendar/UserCalendar.aspx/GetAvailabilityRecords', contentType: 'application/json; charset=utf-8', dataType: 'json',
                data: JSON.stringify({ userId: userId }) }).done(function (r) {
                    var data = JSON.parse(r.d);
                    if (data.error) { toastr.error(data.error); return; }
                    items = data.map(function (a) {
                        var t = (a.FromTime || '').length > 5 ? a.FromTime.substring(11, 16) : (a.FromTime || '');
                        var e = (a.ToTime || '').length > 5 ? a.ToTime.substring(11, 16) : (a.ToTime || '');
                        return { date: msDate(a.CreatedAt), cls: a.AvailabilityStatus === 'Unavailable' ? 'bg-secondary' : 'bg-success',
                                 text: a.AvailabilityStatus + (t ? ' ' + t + (e ? '-' + e : '') : '') };
                    });
                    cal.render();
                });
            cal.render();
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
