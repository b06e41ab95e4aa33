<%@ Page Title="Manage Time Off" Language="C#" AutoEventWireup="true" CodeBehind="ManageTimeOutRequest.aspx.cs" Inherits="ElreDor.Timesheet.ManageTimeOutRequest" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-2">
            <h4 class="mb-0">Time Off Requests</h4>
            <asp:Button ID="btn_ApproveAll" runat="server" Text="Approve selected" CssClass="btn btn-success btn-sm" OnClick="btn_ApproveAll_Click" />
        </div>
        <table class="table table-sm table-bordered align-middle">
            <thead class="table-light"><tr><th><asp:CheckBox ID="chkAll" runat="server" onclick="$('.chkRow input').prop('checked', this.checked);" /></th><th>Employee</th><th>Category</th><th>From</th><th>To</th><th>Hours</th><th>Subject</th><th>Status</th><th>Actions</th></tr></thead>
            <tbody>
            <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="TimeOffRequest_ItemDataBound" OnItemCommand="TimeOff_ActionCommand">
                <ItemTemplate>
                    <tr>
                        <td><asp:CheckBox ID="chkRow" runat="server" CssClass="chkRow" Visible='<%# Eval("ApprovalStatus").ToString() == "Pending" %>' />
                            <asp:HiddenField ID="hfLeaveData" runat="server" Value='<%# Eval("ID") + "|" + Eval("email_id") + "|" + Eval("UserFromTime") + "|" + Eval("UserToTime") + "|" + Eval("UserName") + "|" + Eval("BaseCategoryName") %>' /></td>
                        <td><%# Eval("UserName") %></td><td><%# Eval("CategoryName") %></td>
                        <td><%# Eval("UserFromTime") %></td><td><%# Eval("UserToTime") %></td><td><%# Eval("EmpAppliedLeaves") %></td>
                        <td><%# Eval("Subject") %></td>
                        <td><span class='badge <%# ElreDor.Classes.Utility.GetLeaveStatusClass(Eval("ApprovalStatus").ToString()) %>'><%# Eval("ApprovalStatus") %></span></td>
                        <td class="text-nowrap">
                            <asp:PlaceHolder ID="phPending" runat="server" Visible='<%# Eval("ApprovalStatus").ToString() == "Pending" %>'>
                                <asp:LinkButton ID="lnkApprove" runat="server" CssClass="btn btn-success btn-sm" OnClick="btnApprove_Click" Visible='<%# Convert.ToInt32(Eval("CategoryId")) != 8 && Convert.ToInt32(Eval("CategoryId")) != 10 %>'>Approve</asp:LinkButton>
                                <asp:LinkButton ID="lnkApproveUnpaid" runat="server" CssClass="btn btn-outline-success btn-sm" OnClick="btnApproveUnpaid_Click" Visible='<%# Convert.ToInt32(Eval("CategoryId")) == 8 %>'
                                    CommandArgument='<%# Eval("ID") + "|" + Eval("email_id") + "|" + Eval("UserName") + "|" + Eval("UserToTime") + "|" + Eval("UserFromTime") %>'>Approve unpaid</asp:LinkButton>
                                <asp:LinkButton ID="lnkApprovePaid" runat="server" CssClass="btn btn-outline-success btn-sm" OnClick="btnApprovePaid_Click" Visible='<%# Convert.ToInt32(Eval("CategoryId")) == 10 %>'
                                    CommandArgument='<%# Eval("ID") + "|" + Eval("email_id") + "|" + Eval("UserName") + "|" + Eval("UserToTime") + "|" + Eval("UserFromTime") %>'>Approve paid</asp:LinkButton>
                                <asp:LinkButton ID="lnkReject1" runat="server" CssClass="btn btn-outline-danger btn-sm">Reject</asp:LinkButton>
                            </asp:PlaceHolder>
                            <asp:LinkButton ID="lnkReject2" runat="server" CssClass="btn btn-outline-danger btn-sm" Visible='<%# Eval("ApprovalStatus").ToString() == "Approved" %>'>Reject</asp:LinkButton>
                            <button type="button" class="btn btn-outline-primary btn-sm" onclick="openEditModal(this)"
                                data-id='<%# Eval("ID") %>' data-from='<%# Eval("FromTime") %>' data-to='<%# Eval("ToTime") %>' data-fromclock='<%# Eval("FromClock") %>'
                                data-toclock='<%# Eval("ToClock") %>' data-hours='<%# Eval("EmpAppliedLeaves") %>' data-desc='<%# Eval("Description") %>' data-user='<%# Eval("UserName") %>' data-userid='<%# Eval("UserId") %>'>Edit</button>
                        </td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
        <asp:HiddenField ID="IdUser" runat="server" />
        <asp:HiddenField ID="hdnDateRange" runat="server" />
        <asp:HiddenField ID="EmailEmployee" runat="server" />
        <asp:HiddenField ID="Reasonreject" runat="server" />
        <asp:HiddenField ID="hdnUserName" runat="server" />
        <asp:Button ID="btnHiddenPostback" runat="server" CssClass="d-none" OnClick="btnHiddenPostback_Click" />
    </div>

    <div class="modal fade" id="rejectModal" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
        <div class="modal-header"><h5 class="modal-title">Reject request of <span id="rejectName"></span></h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
        <div class="modal-body"><div id="rejectRange" class="small mb-2"></div><label class="form-label">Reason</label><textarea id="rejectReason" class="form-control" rows="3"></textarea></div>
        <div class="modal-footer"><button type="button" class="btn btn-danger" onclick="submitReject();">Reject</button></div>
    </div></div></div>

    <div class="modal fade" id="editLeaveModal" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
        <div class="modal-header"><h5 class="modal-title">Edit request of <span id="editName"></span></h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
        <div class="modal-body">
            <asp:HiddenField ID="hfEditLeaveId" runat="server" />
            <asp:HiddenField ID="hfOldApplied" runat="server" />
            <div class="row g-2">
                <div class="col-6"><label class="form-label small">From date (MM/dd/yyyy)</label><input type="text" name="editFromDate" id="editFromDate" class="form-control form-control-sm" /></div>
                <div class="col-6"><label class="form-label small">From time (HH:mm)</label><input type="text" name="editFromTime" id="editFromTime" class="form-control form-control-sm" /></div>
                <div class="col-6"><label class="form-label small">To date (MM/dd/yyyy)</label><input type="text" name="editToDate" id="editToDate" class="form-control form-control-sm" /></div>
                <div class="col-6"><label class="form-label small">To time (HH:mm)</label><input type="text" name="editToTime" id="editToTime" class="form-control form-control-sm" /></div>
                <div class="col-6"><label class="form-label small">Hours</label><input type="number" step="0.5" name="editAppliedHours" id="editAppliedHours" class="form-control form-control-sm" /></div>
                <div class="col-12"><label class="form-label small">Description</label><textarea name="editDescription" id="editDescription" class="form-control form-control-sm" rows="2"></textarea></div>
            </div>
        </div>
        <div class="modal-footer"><asp:Button ID="btnSaveEditLeave" runat="server" Text="Save" CssClass="btn btn-primary" OnClientClick="return validateEdit();" OnClick="btnSaveEditLeave_Click" /></div>
    </div></div></div>

    <script>
        function openRejectModal(rowId, email, dateRange, userName) {
            $('#IdUser').val(rowId); $('#EmailEmployee').val(email); $('#hdnDateRange').val(dateRange); $('#hdnUserName').val(userName);
            $('#rejectName').text(userName); $('#rejectRange').text(dateRange); $('#rejectReason').val('');
            bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).show();
        }
        function submitReject() {
            var r = $.trim($('#rejectReason').val());
            if (!r) { toastr.error('Please enter a reason.'); return; }
            $('#Reasonreject').val(r); $('#btnHiddenPostback').click();
        }
        function openEditModal(btn) {
            var b = $(btn);
            $('#hfEditLeaveId').val(b.data('id')); $('#hfOldApplied').val(b.data('hours'));
            $('#editFromDate').val(b.data('from')); $('#editToDate').val(b.data('to'));
            $('#editFromTime').val(b.data('fromclock')); $('#editToTime').val(b.data('toclock'));
            $('#editAppliedHours').val(b.data('hours')); $('#editDescription').val(b.data('desc')); $('#editName').text(b.data('user'));
            editHolidays = []; loadHolidayDates(b.data('userid'), function (d) { editHolidays = d || []; });
            bootstrap.Modal.getOrCreateInstance(document.getElementById('editLeaveModal')).show();
        }
        // A holiday of the request's user can't be chosen as From or To (holidays come as yyyy-MM-dd).
        var editHolidays = [];
        $(document).on('change', '#editFromDate, #editToDate', function () {
            var m = /^(\d{2})\/(\d{2})\/(\d{4})$/.exec(this.value);
            if (m && editHolidays.indexOf(m[3] + '-' + m[1] + '-' + m[2]) >= 0) { toastr.error(this.value + ' is a holiday.'); this.value = ''; }
        });
        function validateEdit() {
            var d = /^\d{2}\/\d{2}\/\d{4}$/, t = /^\d{2}:\d{2}$/;
            if (!d.test($('#editFromDate').val()) || !d.test($('#editToDate').val())) { toastr.error('Dates must be MM/dd/yyyy.'); return false; }
            if (!t.test($('#editFromTime').val()) || !t.test($('#editToTime').val())) { toastr.error('Times must be HH:mm.'); return false; }
            return true;
        }
        // Holiday dates of a user, for date pickers (page method).
        function loadHolidayDates(userId, cb) {
            $.ajax({ type: 'POST', url: '/Timesheet/ManageTimeOutRequest.aspx/GetHolidayDates', contentType: 'application/json; charset=utf-8', dataType: 'json',
                data: JSON.stringify({ userId: userId }) }).done(function (r) { if (cb) cb(r.d); });
        }
        $(function () { if (typeof hidePageLoader === 'function') hidePageLoader(); });
    </script>
</asp:Content>
