<%@ Page Title="Team Tasks" Language="C#" AutoEventWireup="true" CodeBehind="TeamTasks.aspx.cs" Inherits="ElreDor.Task.TeamTasks" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link rel="stylesheet" href="/lib/datatables.net-bs5/css/dataTables.bootstrap5.min.css" />
    <script src="/lib/datatables.net/js/dataTables.min.js"></script>
    <script src="/lib/datatables.net-bs5/js/dataTables.bootstrap5.min.js"></script>
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Team Tasks</h4>
            <div class="d-flex gap-2">
                <button type="button" class="btn btn-outline-primary btn-sm" onclick="return openReassign();"><i class="fa fa-user"></i> Reassign / Deadline</button>
                <button type="button" class="btn btn-outline-secondary btn-sm" onclick="return revertTasks();"><i class="fa fa-undo"></i> Revert</button>
            </div>
        </div>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <div class="table-responsive">
            <table id="teamTasksTable" class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light"><tr><th><asp:CheckBox ID="chkAll" runat="server" ClientIDMode="Static" /></th><th>Task</th><th>Project</th><th>Client</th><th>Entity</th><th>Service</th><th>Tier</th><th>Assigned To</th><th>Deadline</th><th>Status</th><th>External</th></tr></thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr data-id='<%# Eval("ID") %>' data-client='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %>' data-entity='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Entity"))) %>' data-service='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %>' data-task='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskDescription"))) %>'>
                                <td><span class="chkItem"><asp:CheckBox ID="chkRow" runat="server" /></span><asp:HiddenField ID="hfSN" runat="server" Value='<%# Eval("ID") %>' /></td>
                                <td><a href='AddTaskNote.aspx?TaskID=<%# Eval("ID") %>'><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskDescription"))) %></a></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectName"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Entity"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TierLevel"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("AssignUser"))) %></td>
                                <td><%# Eval("Deadline", "{0:MM/dd/yyyy}") %></td>
                                <td><span class="badge bg-secondary"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("InternalStatus"))) %></span></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ExternalStatus"))) %></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
        <asp:HiddenField ID="hdnId" runat="server" />
        <asp:HiddenField ID="hfSelectedIds" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnRevertTaskId" runat="server" />
        <asp:HiddenField ID="hdnRevertTaskIds" runat="server" />
        <asp:HiddenField ID="hfSelectedClients" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedEntities" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedServices" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedTasks" runat="server" ClientIDMode="Static" />
    </div>

    <div class="modal fade" id="AssigneeUpdateModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Reassign Tasks</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="mb-2"><asp:Label ID="lblAsignToUser" runat="server" Text="Assign to" CssClass="form-label" /><asp:DropDownList ID="ddlAsignFromUser" runat="server" CssClass="form-select" /></div>
                <div class="mb-2"><asp:Label ID="lblassigneeDeadline" runat="server" Text="Deadline (MM/dd/yyyy)" CssClass="form-label" /><asp:TextBox ID="txtassigneeDeadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" /></div>
            </div>
            <div class="modal-footer"><asp:Button ID="btnBulkUpdate" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnTaskUpdate_Click" OnClientClick="return collectTasks();" /></div>
        </div></div>
    </div>

    <script>
        function uniq(a) { return a.filter(function (v, i) { return v !== '' && a.indexOf(v) === i; }); }
        function collectTasks() {
            var rows = $('#teamTasksTable tbody tr').filter(function () { return $(this).find('.chkItem input').is(':checked'); });
            if (!rows.length) { toastr.error('Please select at least one task.'); return false; }
            var ids = [], c = [], e = [], s = [], t = [];
            rows.each(function () { ids.push(String($(this).data('id'))); c.push(String($(this).data('client'))); e.push(String($(this).data('entity'))); s.push(String($(this).data('service'))); t.push(String($(this).data('task'))); });
            $('#hfSelectedIds').val(uniq(ids).join(',')); $('#hfSelectedClients').val(uniq(c).join(','));
            $('#hfSelectedEntities').val(uniq(e).join(',')); $('#hfSelectedServices').val(uniq(s).join(',')); $('#hfSelectedTasks').val(uniq(t).join(','));
            return true;
        }
        function openReassign() { if (collectTasks()) $('#AssigneeUpdateModal').modal('show'); return false; }
        function revertTasks() {
            if (!collectTasks()) return false;
            if (!confirm('Revert the selected tasks to their previous assignee?')) return false;
            showPageLoader(); __doPostBack('BulkRevertTask', ''); return false;
        }
        $(document).on('change', '#chkAll', function () { $('#teamTasksTable .chkItem input').prop('checked', this.checked); });
    </script>
</asp:Content>
