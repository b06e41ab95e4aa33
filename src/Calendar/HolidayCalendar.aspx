<%@ Page Title="Holiday Calendar" Language="C#" AutoEventWireup="true" CodeBehind="HolidayCalendar.aspx.cs" Inherits="ElreDor.Calendar.HolidayCalendar" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4>Holiday Calendar</h4>
        <asp:HiddenField ID="hdn_Admin" runat="server" Value="0" />
        <asp:Panel ID="pnl_Admin" runat="server" Visible="false" CssClass="card mb-3">
            <div class="card-body d-flex flex-wrap align-items-end gap-2">
                <div><asp:Label ID="lblK1Deadline" runat="server" AssociatedControlID="txtK1Deadline" CssClass="form-label small mb-0" Text="Date"></asp:Label>
                    <asp:TextBox ID="txtK1Deadline" runat="server" TextMode="Date" CssClass="form-control form-control-sm"></asp:TextBox>
                    <asp:RequiredFieldValidator runat="server" ControlToValidate="txtK1Deadline" ErrorMessage="Date is required" CssClass="text-danger small" Display="Dynamic" ValidationGroup="holiday"></asp:RequiredFieldValidator></div>
                <div><asp:Label ID="LabelCountry" runat="server" AssociatedControlID="DropDownListCountry" CssClass="form-label small mb-0" Text="Location"></asp:Label>
                    <asp:DropDownList ID="DropDownListCountry" runat="server" CssClass="form-select form-select-sm">
                        <asp:ListItem Value="USA">USA</asp:ListItem>
                        <asp:ListItem Value="Pakistan">Pakistan</asp:ListItem>
                    </asp:DropDownList></div>
                <div><asp:Label ID="lblCompanyNickName" runat="server" AssociatedControlID="txtNotes" CssClass="form-label small mb-0" Text="Holiday"></asp:Label>
                    <asp:TextBox ID="txtNotes" runat="server" CssClass="form-control form-control-sm"></asp:TextBox></div>
                <asp:Button ID="btnSave" runat="server" Text="Add holiday" CssClass="btn btn-primary btn-sm" OnClick="btnSave_Click" ValidationGroup="holiday" />
                <asp:Button ID="btnCancel" runat="server" Text="Clear" CssClass="btn btn-outline-secondary btn-sm" OnClientClick="this.form.reset(); return false;" />
            </div>
        </asp:Panel>
        <div id="holidayCalendar"></div>
    </div>
    <script src="/Scripts/month-calendar.js"></script>
    <script>
        $(function () {
            var items = [], isAdmin = $('#<%= hdn_Admin.ClientID %>').val() === '1';
            $('#<%= txtK1Deadline.ClientID %>').attr('type', 'date'); // Mono renders TextMode="Date" without its type
            function pm(name, data) { return $.ajax({ type: 'POST', url: '/Calendar/HolidayCalendar.aspx/' + name, contentType: 'application/json; charset=utf-8', dataType: 'json', data: JSON.stringify(data || {}) }); }
            var cal = MonthCalendar('holidayCalendar', function () { return items; }, function (id) {
                if (!confirm('Delete this holiday?')) return;
                pm('DeleteHolidayEvent', { id: id }).done(function (r) {
                    var res = JSON.parse(r.d);
                    if (res.success) { toastr.success(res.message); load(); } else { toastr.error(res.message); }
                });
            });
            function load() {
                pm('GetHolidaysLeaves').done(function (r) {
                    var data = JSON.parse(r.d);
                    if (data.error) { toastr.error(data.error); return; }
                    items = data.map(function (h) {
                        return { date: msDate(h.Date), id: h.Id, deletable: isAdmin && h.EventType === 'Holiday',
                                 cls: h.EventType === 'Holiday' ? 'bg-info text-dark' : (h.ApprovalStatus === 'Approved' ? 'bg-success' : 'bg-warning text-dark'),
                                 text: h.EventType === 'Holiday' ? h.Description + ' (' + h.Location + ')' : h.EmployeeName + ': ' + (h.CategoryName || 'Leave') };
                    });
                    cal.render();
                });
            }
            cal.render(); load();
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
