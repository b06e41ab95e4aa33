<%@ Page Title="Task" Language="C#" AutoEventWireup="true" CodeBehind="../AddTaskNote.aspx.cs" Inherits="ElreDor.AddTaskNote" MasterPageFile="~/SiteMaster.Master" ValidateRequest="false" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0"><asp:Label ID="lblTaskDes" runat="server" /></h4>
            <div class="d-flex gap-2">
                <asp:HyperLink ID="lnkBack" runat="server" CssClass="btn btn-outline-secondary btn-sm">Back</asp:HyperLink>
            </div>
        </div>
        <div class="card mb-3"><div class="card-body row g-2 small">
            <div class="col-md-3"><span class="fw-semibold">Project: </span><asp:Label ID="lblPrjectName" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Owner: </span><asp:Label ID="lblProjectOwner" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Lead: </span><asp:Label ID="lblProjectLead" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Location: </span><asp:Label ID="lblLocation" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Client: </span><asp:LinkButton ID="lblClient" runat="server" OnClick="lnkClient_Click" CausesValidation="false" /></div>
            <div class="col-md-3"><span class="fw-semibold">Entity: </span><asp:Label ID="lblEntity" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Service: </span><asp:Label ID="Label1" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Deadline: </span><asp:Label ID="lblDeadline" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Assigned to: </span><asp:Label ID="lblAssignTo" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">External deadline: </span><asp:Label ID="lblExternalDeadline" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Internal deadline: </span><asp:Label ID="lblInternalDeadline" runat="server" /></div>
        </div></div>

        <div class="row g-3">
            <div class="col-lg-6">
                <div class="card mb-3">
                    <div class="card-header">Status</div>
                    <div class="card-body">
                        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
                            <ContentTemplate>
                                <div class="mb-2"><label class="form-label">External status</label>
                                    <asp:DropDownList ID="ddlExternalstatus" runat="server" CssClass="form-select" />
                                    <asp:RequiredFieldValidator ID="rfvExternalStatus" runat="server" ControlToValidate="ddlExternalstatus" InitialValue="0" ValidationGroup="Action" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Select an external status." /></div>
                                <div class="mb-2"><label class="form-label">External note</label><textarea id="txtExternalNote" runat="server" class="form-control" rows="2"></textarea></div>
                                <div class="mb-2"><label class="form-label">Internal status</label>
                                    <asp:DropDownList ID="ddlInternalstatus" runat="server" CssClass="form-select" />
                                    <asp:RequiredFieldValidator ID="rfvInternalStatus" runat="server" ControlToValidate="ddlInternalstatus" InitialValue="0" ValidationGroup="Action" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Select an internal status." /></div>
                                <div class="mb-2"><label class="form-label">Internal note</label><textarea id="txtInternalNote" runat="server" class="form-control" rows="2"></textarea></div>
                                <asp:Button ID="btnSaveAction" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnSaveAction_Click" ValidationGroup="Action" />
                            </ContentTemplate>
                        </asp:UpdatePanel>
                    </div>
                </div>

                <div class="card mb-3">
                    <div class="card-header d-flex justify-content-between align-items-center">
                        <span>Subtasks</span>
                        <asp:Button ID="btnShowAddSubTaskPanel" runat="server" Text="Add Subtask" CssClass="btn btn-outline-primary btn-sm" OnClick="ShowAddSubTaskPanel_Click" CausesValidation="false" />
                    </div>
                    <div class="card-body">
                        <asp:Panel ID="pnlAddSubTask" runat="server" Visible="false" CssClass="mb-3">
                            <asp:HiddenField ID="hiddenSubTaskId" runat="server" />
                            <asp:TextBox ID="txtSubTaskDescription" runat="server" CssClass="form-control mb-1" placeholder="Subtask description" />
                            <asp:RequiredFieldValidator ID="rfvSubTaskDescription" runat="server" ControlToValidate="txtSubTaskDescription" ValidationGroup="SubTask" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Enter a description." />
                            <div class="d-flex gap-2 mt-1">
                                <asp:Button ID="btnAddSubTask" runat="server" Text="Save" CssClass="btn btn-primary btn-sm" OnClick="AddSubTask_Click" ValidationGroup="SubTask" />
                                <asp:Button ID="Button1" runat="server" Text="Cancel" CssClass="btn btn-outline-secondary btn-sm" OnClick="CancelSubTask_Click" CausesValidation="false" />
                            </div>
                        </asp:Panel>
                        <asp:Panel ID="panelSubTasksRepeater" runat="server">
                            <table class="table table-sm align-middle mb-0">
                                <thead><tr><th>Subtask</th><th>Status</th><th></th></tr></thead>
                                <tbody>
                                    <asp:Repeater ID="rptSubTasks" runat="server">
                                        <ItemTemplate>
                                            <tr>
                                                <td><a href='AddSubTaskNote.aspx?TaskID=<%# Eval("TaskID") %>&SubTaskID=<%# Eval("SubTaskID") %>'><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("SubTaskDescription"))) %></a></td>
                                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("InternalStatus"))) %></td>
                                                <td class="text-nowrap">
                                                    <asp:Button ID="btnEditSubTask" runat="server" Text="Edit" CssClass="btn btn-outline-primary btn-sm" OnClick="EditSubTask_Click" CommandArgument='<%# Eval("SubTaskID") %>' CausesValidation="false" />
                                                    <asp:Button ID="btnDeleteSubTask" runat="server" Text="Delete" CssClass="btn btn-outline-danger btn-sm" OnClick="DeleteSubTask_Click" CommandArgument='<%# Eval("SubTaskID") %>' CausesValidation="false" OnClientClick="return confirm('Delete this subtask?');" />
                                                </td>
                                            </tr>
                                        </ItemTemplate>
                                    </asp:Repeater>
                                </tbody>
                            </table>
                        </asp:Panel>
                    </div>
                </div>
            </div>

            <div class="col-lg-6">
                <div class="card mb-3">
                    <div class="card-header">Comments</div>
                    <div class="card-body">
                        <asp:UpdatePanel ID="upComments" runat="server">
                            <ContentTemplate>
                                <asp:TextBox ID="editor" runat="server" TextMode="MultiLine" Rows="3" CssClass="form-control mb-2" placeholder="Write a comment" />
                                <asp:TextBox ID="simpleTextarea" runat="server" TextMode="MultiLine" CssClass="d-none" />
                                <div class="d-flex gap-2 mb-3">
                                    <asp:Button ID="submitBtn" runat="server" Text="Add Comment" CssClass="btn btn-primary btn-sm" OnClick="SubmitBtn_Click" CausesValidation="false" />
                                    <asp:Button ID="btnRefreshComments" runat="server" ClientIDMode="Static" Text="Refresh" CssClass="btn btn-outline-secondary btn-sm" OnClick="btnRefreshComments_Click" CausesValidation="false" />
                                </div>
                                <asp:Repeater ID="rptComments" runat="server">
                                    <ItemTemplate>
                                        <div class="border rounded p-2 mb-2 comment" data-id='<%# Eval("CommentID") %>'>
                                            <div class="d-flex justify-content-between small text-muted">
                                                <span><strong><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("CreatedByName"))) %></strong> &middot; <%# Eval("CreatedDate", "{0:MM/dd/yyyy HH:mm}") %></span>
                                                <span>
                                                    <a href="#" class="comment-edit" title="Edit" style='<%# CanEditComment(Eval("CreatedByUserId")) ? "" : "display:none" %>'><i class="fa fa-pencil"></i></a>
                                                    <a href="#" class="comment-delete text-danger ms-2" title="Delete" style='<%# CanEditComment(Eval("CreatedByUserId")) ? "" : "display:none" %>'><i class="fa fa-trash"></i></a>
                                                </span>
                                            </div>
                                            <div class="comment-text" style="white-space:pre-wrap"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskComment"))) %></div>
                                        </div>
                                    </ItemTemplate>
                                </asp:Repeater>
                            </ContentTemplate>
                        </asp:UpdatePanel>
                    </div>
                </div>
            </div>
        </div>
    </div>

    <div class="modal fade" id="clientModal" tabindex="-1">
        <div class="modal-dialog modal-lg"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Client</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div id="Contentloader" class="text-muted small">Loading...</div>
                <div class="row g-2 mb-3">
                    <div class="col-md-6"><span class="fw-semibold">Name: </span><asp:Label ID="lblName" runat="server" /></div>
                    <div class="col-md-6"><span class="fw-semibold">Status: </span><asp:Label ID="lblStatus" runat="server" /></div>
                    <div class="col-md-6"><span class="fw-semibold">Type: </span><asp:Label ID="lblType" runat="server" /></div>
                    <div class="col-md-6"><span class="fw-semibold">Difficulty: </span><asp:Label ID="lblDifficultyType" runat="server" /></div>
                    <div class="col-md-6"><span class="fw-semibold">Tax year end: </span><asp:Label ID="lblTaxYearEnd" runat="server" /></div>
                    <div class="col-md-6"><span class="fw-semibold">Address: </span><asp:Label ID="lblAddress" runat="server" /></div>
                </div>
                <table class="table table-sm"><thead><tr><th>Contact</th><th>Phone</th><th>Email</th></tr></thead><tbody>
                    <asp:Repeater ID="rptContacts" runat="server"><ItemTemplate>
                        <tr><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Name"))) %></td><td class="phone"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("PhoneNumber"))) %></td><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Email"))) %></td></tr>
                    </ItemTemplate></asp:Repeater>
                </tbody></table>
                <asp:Label ID="lblNoContacts" runat="server" Text="No contacts." Visible="false" />
            </div>
        </div></div>
    </div>

    <script>
        function applyPhoneMask() {
            $('#Contentloader').hide();
            $('#clientModal .phone').each(function () {
                var d = $(this).text().replace(/\D/g, '');
                if (d.length === 10) $(this).text('(' + d.substr(0, 3) + ') ' + d.substr(3, 3) + '-' + d.substr(6));
            });
        }
        function callComment(method, data) {
            return $.ajax({ type: 'POST', url: 'AddTaskNote.aspx/' + method, data: JSON.stringify(data), contentType: 'application/json; charset=utf-8', dataType: 'json' })
                .done(function (r) {
                    var d = r.d || {};
                    if (d.success) { toastr.success(d.message); $('#btnRefreshComments').click(); } else { toastr.error(d.message); }
                }).fail(function () { toastr.error('Something went wrong. Please try again.'); });
        }
        $(document).on('click', '.comment-edit', function (e) {
            e.preventDefault();
            var box = $(this).closest('.comment'), text = prompt('Edit comment', box.find('.comment-text').text());
            if (text !== null) callComment('EditComment', { commentId: box.data('id'), commentText: text });
        });
        $(document).on('click', '.comment-delete', function (e) {
            e.preventDefault();
            if (confirm('Delete this comment?')) callComment('DeleteComment', { commentId: $(this).closest('.comment').data('id') });
        });
    </script>
</asp:Content>
