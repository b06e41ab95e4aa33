<%@ Page Title="Manage Tasks" Language="C#" AutoEventWireup="true" CodeBehind="ManageTier.aspx.cs" Inherits="ElreDor.Project.ManageTier" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link rel="stylesheet" href="/lib/datatables.net-bs5/css/dataTables.bootstrap5.min.css" />
    <script src="/lib/datatables.net/js/dataTables.min.js"></script>
    <script src="/lib/datatables.net-bs5/js/dataTables.bootstrap5.min.js"></script>
    <style>.labelview { border: 0; background: transparent; appearance: none; padding-left: 0; }</style>
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Manage Tasks</h4>
            <a href="UserProjects.aspx" class="btn btn-outline-secondary btn-sm">Back</a>
        </div>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <div class="card mb-3"><div class="card-body row g-2">
            <div class="col-md-3"><span class="fw-semibold">Project: </span><asp:Label ID="lblProjectName" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Client: </span><asp:Label ID="lblClient" runat="server" /></div>
            <div class="col-md-2"><span class="fw-semibold">Entity: </span><asp:Label ID="lblEntity" runat="server" /></div>
            <div class="col-md-2"><span class="fw-semibold">Service: </span><asp:Label ID="lblService" runat="server" /></div>
            <div class="col-md-2"><span class="fw-semibold">Deadline: </span><asp:Label ID="lblDeadline" runat="server" /></div>
        </div></div>
        <asp:HiddenField ID="hfStatus" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfRecurrenceType" runat="server" />
        <asp:HiddenField ID="hfRecurrenceDay" runat="server" />
        <asp:HiddenField ID="hfRecurrenceStart" runat="server" />
        <asp:HiddenField ID="hfRecurrenceEnd" runat="server" />
        <asp:HiddenField ID="hdnTaskPrimaryId" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnTaskId" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnTaskText" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnUserId" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnDeadline" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnOldDate" runat="server" ClientIDMode="Static" />

        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <div class="mb-2 d-flex gap-2">
                    <asp:Button ID="btnAddNewRow" runat="server" Text="Add New Row" CssClass="btn btn-outline-primary btn-sm" OnClick="btnAddNewRow_Click" CausesValidation="false" />
                </div>
                <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
                    <HeaderTemplate>
                        <table id="myRepeaterTable" class="table table-bordered table-sm align-middle">
                            <thead class="table-light"><tr><th>Task</th><th>Tier</th><th>Assigned To</th><th>Deadline</th><th>Status</th><th>Recurrence</th><th>Actions</th></tr></thead>
                            <tbody>
                    </HeaderTemplate>
                    <ItemTemplate>
                        <tr>
                            <td><asp:HiddenField ID="hdnTaskID" runat="server" Value='<%# Eval("ID") %>' /><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskDescription"))) %></td>
                            <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TierLevel"))) %></td>
                            <td><asp:DropDownList ID="ddlUser" runat="server" Enabled="false" CssClass="form-select form-select-sm labelview" /></td>
                            <td><asp:TextBox ID="txtDeadline" runat="server" Enabled="false" CssClass="form-control form-control-sm labelview" Text='<%# Eval("Deadline", "{0:MM/dd/yyyy}") %>' /></td>
                            <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("InternalStatus"))) %></td>
                            <td class="small"><%# Convert.ToBoolean(Eval("IsRecurring")) ? Eval("RecurrenceType") + ", day " + Eval("DayOfPeriod") + "<br/>" + Eval("StartDate", "{0:MM/dd/yyyy}") + " - " + Eval("EndDate", "{0:MM/dd/yyyy}") : "" %></td>
                            <td class="text-nowrap">
                                <asp:LinkButton ID="btnEdit" runat="server" CommandName="Edit" CommandArgument='<%# Eval("ID") %>' CssClass="btn btn-sm btn-outline-primary" ToolTip="Edit" CausesValidation="false"><i class="fa fa-pencil"></i></asp:LinkButton>
                                <asp:LinkButton ID="btnUpdate" runat="server" CommandName="Update" CommandArgument='<%# Eval("ID") %>' Visible="false" CssClass="btn btn-sm btn-success" CausesValidation="false">Update</asp:LinkButton>
                                <asp:LinkButton ID="btnCancel" runat="server" CommandName="Cancel" CommandArgument='<%# Eval("ID") %>' Visible="false" CssClass="btn btn-sm btn-outline-secondary" CausesValidation="false">Cancel</asp:LinkButton>
                                <asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" CommandArgument='<%# Eval("ID") %>' CssClass="btn btn-sm btn-outline-danger" ToolTip="Delete" CausesValidation="false" OnClientClick="return confirm('Delete this task?');"><i class="fa fa-trash"></i></asp:LinkButton>
                                <button type="button" class="btn btn-sm btn-outline-secondary" title="Recurrence" onclick='openRecurrence(<%# Eval("ID") %>, <%# Convert.ToBoolean(Eval("IsRecurring")) ? "true" : "false" %>, "<%# Eval("RecurrenceType") %>", "<%# Eval("DayOfPeriod") %>", "<%# Eval("StartDate", "{0:MM/dd/yyyy}") %>", "<%# Eval("EndDate", "{0:MM/dd/yyyy}") %>")'><i class="fa fa-repeat"></i></button>
                            </td>
                        </tr>
                    </ItemTemplate>
                    <FooterTemplate>
                            </tbody>
                        </table>
                        <div id="insertRow" class="card mt-2" runat="server" visible='<%# ShowInsertRow %>'><div class="card-body row g-2 align-items-end">
                            <div class="col-md-4"><label class="form-label">Task</label><asp:DropDownList ID="ddlNewTask" runat="server" CssClass="form-select form-select-sm new-task" /></div>
                            <div class="col-md-3"><label class="form-label">User</label><asp:DropDownList ID="ddlNewUser" runat="server" CssClass="form-select form-select-sm new-user" /></div>
                            <div class="col-md-2"><label class="form-label">Deadline</label><asp:TextBox ID="txtNewDeadline" runat="server" CssClass="form-control form-control-sm new-deadline" placeholder="MM/dd/yyyy" autocomplete="off" /></div>
                            <div class="col-md-3 d-flex gap-2">
                                <button type="button" class="btn btn-primary btn-sm" onclick="return saveNewRow();">Save</button>
                                <button type="button" class="btn btn-outline-primary btn-sm" onclick="return recurringNewRow();">Save as recurring</button>
                            </div>
                        </div></div>
                    </FooterTemplate>
                </asp:Repeater>
                <div style="display:none"><asp:Button ID="btnInsertTask" runat="server" ClientIDMode="Static" OnClick="btnInsertTask_Click" CausesValidation="false" /></div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div class="modal fade" id="RecurringModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Recurring Task</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="row g-2 align-items-center">
                    <div class="col-6"><asp:RadioButton ID="rdoMonthly" runat="server" GroupName="rec" Text=" Monthly" Checked="true" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayMonthly" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayMonthly" runat="server" ControlToValidate="txtDayMonthly" Enabled="false" ValidationGroup="Rec" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayMonthly" runat="server" ControlToValidate="txtDayMonthly" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><asp:RadioButton ID="rdoQuarterly" runat="server" GroupName="rec" Text=" Quarterly" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayQuarterly" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayQuarterly" runat="server" ControlToValidate="txtDayQuarterly" Enabled="false" ValidationGroup="Rec" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayQuarterly" runat="server" ControlToValidate="txtDayQuarterly" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><asp:RadioButton ID="rdoHalfYearly" runat="server" GroupName="rec" Text=" Half-Yearly" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayHalfYearly" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayHalfYearly" runat="server" ControlToValidate="txtDayHalfYearly" Enabled="false" ValidationGroup="Rec" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayHalfYearly" runat="server" ControlToValidate="txtDayHalfYearly" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><asp:RadioButton ID="rdoYearly" runat="server" GroupName="rec" Text=" Yearly" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayYearly" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayYearly" runat="server" ControlToValidate="txtDayYearly" Enabled="false" ValidationGroup="Rec" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayYearly" runat="server" ControlToValidate="txtDayYearly" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><label class="form-label">Start</label><asp:TextBox ID="startDate" runat="server" CssClass="form-control form-control-sm" placeholder="MM/dd/yyyy" />
                        <asp:RequiredFieldValidator ID="rfvStartDate" runat="server" ControlToValidate="startDate" ValidationGroup="Rec" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Required" /></div>
                    <div class="col-6"><label class="form-label">End</label><asp:TextBox ID="endDate" runat="server" CssClass="form-control form-control-sm" placeholder="MM/dd/yyyy" />
                        <asp:RequiredFieldValidator ID="rfvEndDate" runat="server" ControlToValidate="endDate" ValidationGroup="Rec" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Required" />
                        <asp:CompareValidator ID="cvDateCompare" runat="server" ControlToValidate="endDate" ControlToCompare="startDate" Operator="GreaterThanEqual" Type="Date" ValidationGroup="Rec" Display="Dynamic" CssClass="text-danger small" ErrorMessage="End before start" /></div>
                </div>
            </div>
            <div class="modal-footer">
                <asp:Button ID="Button1" runat="server" Text="Close" CssClass="btn btn-outline-secondary" OnClientClick="$('#RecurringModal').modal('hide'); return false;" CausesValidation="false" />
                <asp:LinkButton ID="btnRecurringSubmit" runat="server" CssClass="btn btn-primary" OnClick="btnRecurringSubmit_Click" ValidationGroup="Rec">Save</asp:LinkButton>
            </div>
        </div></div>
    </div>

    <div class="modal fade" id="UserRecurringModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Change Recurrence</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="row g-2 align-items-center">
                    <div class="col-6"><asp:RadioButton ID="rdoMonthly2" runat="server" GroupName="rec2" Text=" Monthly" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayMonthly2" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayMonthly2" runat="server" ControlToValidate="txtDayMonthly2" Enabled="false" ValidationGroup="Rec2" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayMonthly2" runat="server" ControlToValidate="txtDayMonthly2" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec2" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><asp:RadioButton ID="rdoQuarterly2" runat="server" GroupName="rec2" Text=" Quarterly" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayQuarterly2" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayQuarterly2" runat="server" ControlToValidate="txtDayQuarterly2" Enabled="false" ValidationGroup="Rec2" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayQuarterly2" runat="server" ControlToValidate="txtDayQuarterly2" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec2" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><asp:RadioButton ID="rdoHalfYearly2" runat="server" GroupName="rec2" Text=" Half-Yearly" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayHalfYearly2" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayHalfYearly2" runat="server" ControlToValidate="txtDayHalfYearly2" Enabled="false" ValidationGroup="Rec2" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayHalfYearly2" runat="server" ControlToValidate="txtDayHalfYearly2" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec2" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><asp:RadioButton ID="rdoYearly2" runat="server" GroupName="rec2" Text=" Yearly" /></div>
                    <div class="col-6"><asp:TextBox ID="txtDayYearly2" runat="server" CssClass="form-control form-control-sm" placeholder="Day (1-31)" />
                        <asp:RequiredFieldValidator ID="rfvDayYearly2" runat="server" ControlToValidate="txtDayYearly2" Enabled="false" ValidationGroup="Rec2" Display="Dynamic" />
                        <asp:RangeValidator ID="rvDayYearly2" runat="server" ControlToValidate="txtDayYearly2" MinimumValue="1" MaximumValue="31" Type="Integer" ValidationGroup="Rec2" Display="Dynamic" CssClass="text-danger small" ErrorMessage="1-31" /></div>
                    <div class="col-6"><label class="form-label">Start</label><asp:TextBox ID="startDate2" runat="server" CssClass="form-control form-control-sm" placeholder="MM/dd/yyyy" />
                        <asp:RequiredFieldValidator ID="rfvStartDate2" runat="server" ControlToValidate="startDate2" ValidationGroup="Rec2" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Required" /></div>
                    <div class="col-6"><label class="form-label">End</label><asp:TextBox ID="endDate2" runat="server" CssClass="form-control form-control-sm" placeholder="MM/dd/yyyy" />
                        <asp:RequiredFieldValidator ID="rfvEndDate2" runat="server" ControlToValidate="endDate2" ValidationGroup="Rec2" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Required" />
                        <asp:CompareValidator ID="cvDateCompare2" runat="server" ControlToValidate="endDate2" ControlToCompare="startDate2" Operator="GreaterThanEqual" Type="Date" ValidationGroup="Rec2" Display="Dynamic" CssClass="text-danger small" ErrorMessage="End before start" /></div>
                </div>
            </div>
            <div class="modal-footer">
                <asp:Button ID="Button3" runat="server" Text="Stop / Delete" CssClass="btn btn-outline-danger" OnClientClick="$('#UserRecurringModal').modal('hide'); $('#DeleteRecurringModal').modal('show'); return false;" CausesValidation="false" />
                <asp:Button ID="Button2" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnRecurringUpdate_Click" ValidationGroup="Rec2" />
            </div>
        </div></div>
    </div>

    <div class="modal fade" id="DeleteRecurringModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-body">Stop this recurrence? Occurrences not yet started are removed.</div>
            <div class="modal-footer">
                <button type="button" class="btn btn-outline-secondary" data-bs-dismiss="modal">No</button>
                <asp:Button ID="btnDeleteRecurringYes" runat="server" Text="Yes" CssClass="btn btn-danger" OnClick="btnRecurringDelete_Click" CausesValidation="false" />
            </div>
        </div></div>
    </div>

    <script>
        if (!$.fn.datepicker) { $.fn.datepicker = function () { return this.attr('placeholder', 'MM/dd/yyyy').attr('autocomplete', 'off'); }; }
        function initializeDataTable() {
            var t = $('#myRepeaterTable');
            if (!t.length || !$.fn.DataTable) return;
            if ($.fn.DataTable.isDataTable(t)) t.DataTable().destroy();
            if (t.find('tbody tr').length) t.DataTable({ stateSave: true, paging: false, searching: true, info: false });
        }
        function openlastParent() { }
        function validDate(s) { return /^\d{2}\/\d{2}\/\d{4}$/.test(s); }
        function copyNewRow() {
            var task = $('.new-task'), user = $('.new-user'), dl = $('.new-deadline').val();
            if (!task.val() || task.val() === '0') { toastr.error('Please select a task.'); return false; }
            if (!user.val() || user.val() === '0') { toastr.error('Please select a user.'); return false; }
            if (!validDate(dl)) { toastr.error('Please enter the deadline as MM/dd/yyyy.'); return false; }
            $('#hdnTaskId').val(task.val()); $('#hdnTaskText').val(task.find('option:selected').text());
            $('#hdnUserId').val(user.val()); $('#hdnDeadline').val(dl);
            return true;
        }
        function saveNewRow() { if (!copyNewRow()) return false; showPageLoader(); $('#btnInsertTask').click(); return false; }
        function recurringNewRow() { if (!copyNewRow()) return false; $('#hdnTaskPrimaryId').val(''); $('#RecurringModal').modal('show'); return false; }
        function openRecurrence(id, isRecurring, type, day, start, end) {
            $('#hdnTaskPrimaryId').val(id);
            if (!isRecurring) { $('#RecurringModal').modal('show'); return; }
            var map = { 'Monthly': 'Monthly2', 'Quarterly': 'Quarterly2', 'Half-Yearly': 'HalfYearly2', 'Yearly': 'Yearly2' }, k = map[type] || 'Monthly2';
            $('#UserRecurringModal input[type=radio]').prop('checked', false);
            $('#UserRecurringModal [id$="rdo' + k + '"]').prop('checked', true);
            $('#UserRecurringModal [id$="txtDay' + k + '"]').val(day);
            $('#UserRecurringModal [id$="startDate2"]').val(start);
            $('#UserRecurringModal [id$="endDate2"]').val(end);
            $('#UserRecurringModal').modal('show');
        }
        $(function () { initializeDataTable(); });
        if (window.Sys && Sys.WebForms) { Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function () { initializeDataTable(); }); }
    </script>
</asp:Content>
