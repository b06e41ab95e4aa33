<%@ Page Title="Calendar" Language="C#" AutoEventWireup="true" CodeBehind="Calendar.aspx.cs" Inherits="ElreDor.Calendar.Calendar" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4>Holidays and leaves</h4>
        <div id="holidayCalendar"></div>
    </div>
    <script src="/Scripts/month-calendar.js"></script>
    <script>
        $(function () {
            var items = [];
            var cal = MonthCalendar('holidayCalendar', function () { return items; });
            $.ajax({ type: 'POST', url: '/Calendar/Calendar.aspx/GetHolidaysLeaves', contentType: 'application/json; charset=utf-8', dataType: 'json', data: '{}' })
                .done(function (r) {
                    var data = JSON.parse(r.d);
                    if (data.error) { toastr.error(data.error); return; }
                    items = data.map(function (h) {
                        return { date: msDate(h.Date), id: h.Id, cls: h.EventType === 'Holiday' ? 'bg-info text-dark' : (h.ApprovalStatus === 'Approved' ? 'bg-success' : 'bg-warning text-dark'),
                                 text: h.EventType === 'Holiday' ? h.Description + ' (' + h.Location + ')' : h.EmployeeName + ': ' + (h.CategoryName || 'Leave') };
                    });
                    cal.render();
                });
            cal.render();
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
