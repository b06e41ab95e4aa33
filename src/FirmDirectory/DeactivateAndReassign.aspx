<%@ Page Title="Deactivate and Reassign" Language="C#" AutoEventWireup="true" CodeBehind="DeactivateAndReassign.aspx.cs" Inherits="ElreDor.FirmDirectory.DeactivateAndReassign" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <style>
        .dar-modal { display: none; position: fixed; inset: 0; background: rgba(0,0,0,.45); z-index: 1060; }
        .dar-modal.is-open { display: block; }
        .dar-modal .dar-dialog { background: #fff; max-width: 560px; margin: 8vh auto; border-radius: .4rem; padding: 1rem; }
        .dar-pill { display: inline-block; padding: .1rem .5rem; border-radius: 1rem; font-size: .8rem; background: #e9ecef; }
        .dar-pill--open { background: #cfe2ff; } .dar-pill--progress { background: #fff3cd; } .dar-pill--pending { background: #ffe5d0; }
        .dar-pill--ontrack { background: #d1e7dd; } .dar-pill--inactive { background: #f8d7da; } .dar-pill--draft { background: #e9ecef; }
        .dar-avatar { width: 48px; height: 48px; border-radius: 50%; background: #6f42c1; color: #fff; display: flex; align-items: center; justify-content: center; font-weight: 600; }
        tr.dar-updated { background: #d1e7dd !important; }
    </style>
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <div class="d-flex align-items-center gap-3">
                <div class="dar-avatar"><%= EmpInitials %></div>
                <div>
                    <h4 class="mb-0"><%= HttpUtility.HtmlEncode(EmpName) %></h4>
                    <div class="text-muted small"><%= HttpUtility.HtmlEncode(EmpEmail) %> · <%= HttpUtility.HtmlEncode(EmpRole) %></div>
                </div>
            </div>
            <a href="FirmDirectoryDetail.aspx" class="btn btn-outline-secondary btn-sm"><i class="fa fa-arrow-left"></i> Back</a>
        </div>

        <div class="card mb-3">
            <div class="card-body row g-2 align-items-end">
                <div class="col-md-3">
                    <label class="form-label">Last working day (MM/dd/yyyy)</label>
                    <asp:TextBox ID="txtLastWorkingDay" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                </div>
                <div class="col-md-2"><asp:Button ID="btnSaveConfirm" runat="server" Text="Save last working day" CssClass="btn btn-danger" OnClick="btnSaveConfirm_Click" OnClientClick="showPageLoader();" /></div>
                <div class="col-md-3 offset-md-1">
                    <label class="form-label">Assign all work to</label>
                    <asp:DropDownList ID="ddlAssignAllUser" runat="server" CssClass="form-select"></asp:DropDownList>
                </div>
                <div class="col-md-2"><asp:Button ID="btnAssignAll" runat="server" Text="Assign all" CssClass="btn btn-primary" OnClick="btnAssignAll_Click" OnClientClick="return darPrepareAssignAll();" /></div>
            </div>
        </div>

        <ul class="nav nav-tabs mb-3">
            <li class="nav-item"><button type="button" class="nav-link active" data-bs-toggle="tab" data-bs-target="#darTasks" id="darTabTasks">Tasks (<%= CountTasks %>)</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#darProjects" id="darTabProjects">Projects (<%= CountProjects %>)</button></li>
        </ul>
        <div class="tab-content">
            <div class="tab-pane fade show active" id="darTasks">
                <div class="d-flex gap-2 mb-2">
                    <asp:TextBox ID="txtTaskSearch" runat="server" CssClass="form-control form-control-sm" placeholder="Search tasks" style="max-width:240px" onkeyup="darFilterTasks();"></asp:TextBox>
                    <asp:DropDownList ID="ddlTaskStatus" runat="server" CssClass="form-select form-select-sm" style="max-width:200px" onchange="darFilterTasks();"></asp:DropDownList>
                    <asp:DropDownList ID="ddlTaskCategory" runat="server" CssClass="form-select form-select-sm" style="max-width:220px" onchange="darFilterTasks();"></asp:DropDownList>
                    <button type="button" class="btn btn-sm btn-outline-primary" onclick="darOpenBulk();"><i class="fa fa-users"></i> Reassign selected</button>
                </div>
                <table class="table table-sm table-bordered align-middle" id="darTaskTable">
                    <thead class="table-light">
                        <tr>
                            <th><input type="checkbox" onclick="$('#darTaskTable .dar-task-chk:visible').prop('checked', this.checked);" /></th>
                            <th>#</th><th>Client</th><th>Task</th>
                            <th id="thTaskCategory" runat="server">Category</th>
                            <th>Status</th><th>Deadline</th><th>Assignee</th>
                        </tr>
                    </thead>
                    <tbody>
                        <asp:Repeater ID="rptTasks" runat="server" OnItemDataBound="rptTasks_ItemDataBound">
                            <ItemTemplate>
                                <tr class="dar-task-row" data-id='<%# Eval("ID") %>' data-status='<%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Status"))) %>' data-category='<%# GetCategoryValue(((System.Data.DataRowView)Container.DataItem).Row) %>'>
                                    <td><input type="checkbox" class="dar-task-chk" value='<%# Eval("ID") %>' /></td>
                                    <td><%# Eval("ID") %></td>
                                    <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                    <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskDescription"))) %></td>
                                    <td runat="server" visible='<%# HasCategory %>'><%# GetCategoryValue(((System.Data.DataRowView)Container.DataItem).Row) %></td>
                                    <td><span class='dar-pill <%# GetPillClass(Eval("Status")) %>'><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Status"))) %></span></td>
                                    <td class="text-nowrap">
                                        <asp:TextBox ID="txtDeadline" runat="server" CssClass="form-control form-control-sm d-inline-block dar-deadline" style="width:120px" Text='<%# FormatUsDate(Eval("Deadline")) %>'></asp:TextBox>
                                        <button type="button" class="btn btn-sm btn-outline-primary" onclick="darRowDeadline(this);" title="Save deadline"><i class="fa fa-check"></i></button>
                                    </td>
                                    <td class="text-nowrap">
                                        <asp:DropDownList ID="ddlAssignee" runat="server" CssClass="form-select form-select-sm d-inline-block dar-assignee" style="width:180px"></asp:DropDownList>
                                        <button type="button" class="btn btn-sm btn-outline-primary" onclick="darRowAssignee(this);" title="Reassign"><i class="fa fa-check"></i></button>
                                    </td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                        <tr id="trEmptyTasks" runat="server"><td colspan="8" class="text-center text-muted">No open tasks.</td></tr>
                    </tbody>
                </table>
            </div>
            <div class="tab-pane fade" id="darProjects">
                <div class="mb-2"><button type="button" class="btn btn-sm btn-outline-primary" onclick="darOpenLead();"><i class="fa fa-users"></i> Reassign selected projects</button></div>
                <h6>Projects led</h6>
                <table class="table table-sm table-bordered align-middle" id="darLeadTable">
                    <thead class="table-light"><tr><th><input type="checkbox" onclick="$('#darLeadTable .dar-lead-chk').prop('checked', this.checked);" /></th><th>Project</th><th>Service</th><th>Lead</th><th>Lead deadline</th><th></th></tr></thead>
                    <tbody>
                        <asp:Repeater ID="rptLeadProjects" runat="server" OnItemDataBound="rptLeadProjects_ItemDataBound">
                            <ItemTemplate>
                                <tr data-project='<%# Eval("Project_id") %>'>
                                    <td><input type="checkbox" class="dar-lead-chk" value='<%# Eval("Project_id") %>' /></td>
                                    <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("SNumber"))) %></td>
                                    <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %></td>
                                    <td><asp:DropDownList ID="ddlLeadAssignee" runat="server" CssClass="form-select form-select-sm dar-proj-user"></asp:DropDownList></td>
                                    <td><asp:TextBox ID="txtLeadDeadline" runat="server" CssClass="form-control form-control-sm dar-proj-deadline" style="width:120px"></asp:TextBox></td>
                                    <td><button type="button" class="btn btn-sm btn-outline-primary" onclick="darProjectRow(this, 'lead');"><i class="fa fa-check"></i></button></td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                        <tr id="trEmptyLeadProjects" runat="server"><td colspan="6" class="text-center text-muted">No projects led.</td></tr>
                    </tbody>
                </table>
                <h6>Projects co-led</h6>
                <table class="table table-sm table-bordered align-middle" id="darCoLeadTable">
                    <thead class="table-light"><tr><th><input type="checkbox" onclick="$('#darCoLeadTable .dar-colead-chk').prop('checked', this.checked);" /></th><th>Project</th><th>Service</th><th>Co-lead</th><th>Co-lead deadline</th><th></th></tr></thead>
                    <tbody>
                        <asp:Repeater ID="rptCoLeadProjects" runat="server" OnItemDataBound="rptCoLeadProjects_ItemDataBound">
                            <ItemTemplate>
                                <tr data-project='<%# Eval("Project_id") %>'>
                                    <td><input type="checkbox" class="dar-colead-chk" value='<%# Eval("Project_id") %>' /></td>
                                    <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("SNumber"))) %></td>
                                    <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %></td>
                                    <td><asp:DropDownList ID="ddlCoLeadAssignee" runat="server" CssClass="form-select form-select-sm dar-proj-user"></asp:DropDownList></td>
                                    <td><asp:TextBox ID="txtCoLeadDeadline" runat="server" CssClass="form-control form-control-sm dar-proj-deadline" style="width:120px"></asp:TextBox></td>
                                    <td><button type="button" class="btn btn-sm btn-outline-primary" onclick="darProjectRow(this, 'co-lead');"><i class="fa fa-check"></i></button></td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                        <tr id="trEmptyCoLeadProjects" runat="server"><td colspan="6" class="text-center text-muted">No projects co-led.</td></tr>
                    </tbody>
                </table>
            </div>
        </div>
    </div>

    <div class="dar-modal" id="darBulkAssignModal" aria-hidden="true">
        <div class="dar-dialog">
            <h5>Reassign selected tasks</h5>
            <label class="form-label">Assign to</label>
            <asp:DropDownList ID="ddlBulkUser" runat="server" CssClass="form-select mb-3"></asp:DropDownList>
            <div class="d-flex gap-2 justify-content-end">
                <button type="button" class="btn btn-secondary" onclick="darClose('darBulkAssignModal');">Cancel</button>
                <asp:Button ID="btnBulkSave" runat="server" Text="Reassign" CssClass="btn btn-primary" OnClick="btnBulkSave_Click" OnClientClick="return darPrepareBulk();" />
            </div>
        </div>
    </div>

    <div class="dar-modal" id="darLeadModal" aria-hidden="true">
        <div class="dar-dialog">
            <h5>Reassign selected projects</h5>
            <div class="row g-2">
                <div class="col-7"><label class="form-label">New lead</label><asp:DropDownList ID="ddlBulkLead" runat="server" CssClass="form-select"></asp:DropDownList></div>
                <div class="col-5"><label class="form-label">Lead deadline</label><input type="text" id="darBulkLeadDeadline" class="form-control" placeholder="MM/dd/yyyy" /></div>
                <div class="col-7"><label class="form-label">New co-lead</label><asp:DropDownList ID="ddlBulkCoLead" runat="server" CssClass="form-select"></asp:DropDownList></div>
                <div class="col-5"><label class="form-label">Co-lead deadline</label><input type="text" id="darBulkCoLeadDeadline" class="form-control" placeholder="MM/dd/yyyy" /></div>
            </div>
            <div class="d-flex gap-2 justify-content-end mt-3">
                <button type="button" class="btn btn-secondary" onclick="darClose('darLeadModal');">Cancel</button>
                <asp:Button ID="btnBulkLeadSave" runat="server" Text="Reassign" CssClass="btn btn-primary" OnClick="btnBulkLeadSave_Click" OnClientClick="return darPrepareLead();" />
            </div>
        </div>
    </div>

    <asp:HiddenField ID="hfBulkIds" runat="server" />
    <asp:HiddenField ID="hfBulkLeadIds" runat="server" />
    <asp:HiddenField ID="hfBulkCoLeadIds" runat="server" />
    <asp:HiddenField ID="hfBulkLeadValues" runat="server" />
    <asp:HiddenField ID="hfAssignAllTaskIds" runat="server" />
    <asp:HiddenField ID="hfAssignAllLeadIds" runat="server" />
    <asp:HiddenField ID="hfAssignAllCoLeadIds" runat="server" />
    <asp:HiddenField ID="hfRowUpdate" runat="server" />
    <asp:HiddenField ID="hfProjectUpdate" runat="server" />
    <div class="d-none">
        <asp:Button ID="btnRowUpdate" runat="server" Text="Row update" OnClick="btnRowUpdate_Click" />
        <asp:Button ID="btnProjectUpdate" runat="server" Text="Project update" OnClick="btnProjectUpdate_Click" />
    </div>

    <script type="text/javascript">
        function darIds(selector) { return $(selector).map(function () { return this.value; }).get().join(','); }
        function darOpen(id) { var m = document.getElementById(id); m.classList.add('is-open'); m.setAttribute('aria-hidden', 'false'); }
        function darClose(id) { var m = document.getElementById(id); m.classList.remove('is-open'); m.setAttribute('aria-hidden', 'true'); }
        function darOpenBulk() {
            if ($('#darTaskTable .dar-task-chk:checked').length === 0) { toastr.error('Please select at least one task.'); return; }
            darOpen('darBulkAssignModal');
        }
        function darPrepareBulk() {
            $('#<%= hfBulkIds.ClientID %>').val(darIds('#darTaskTable .dar-task-chk:checked'));
            showPageLoader(); return true;
        }
        function darOpenLead() {
            if ($('.dar-lead-chk:checked, .dar-colead-chk:checked').length === 0) { toastr.error('Please select at least one project.'); return; }
            darOpen('darLeadModal');
        }
        function darPrepareLead() {
            $('#<%= hfBulkLeadIds.ClientID %>').val(darIds('.dar-lead-chk:checked'));
            $('#<%= hfBulkCoLeadIds.ClientID %>').val(darIds('.dar-colead-chk:checked'));
            var lead = $('#<%= ddlBulkLead.ClientID %>'), colead = $('#<%= ddlBulkCoLead.ClientID %>');
            var leadId = lead.val() === '0' ? '' : lead.val(), coleadId = colead.val() === '0' ? '' : colead.val();
            $('#<%= hfBulkLeadValues.ClientID %>').val([leadId, leadId ? lead.find('option:selected').text() : '', $('#darBulkLeadDeadline').val(),
                coleadId, coleadId ? colead.find('option:selected').text() : '', $('#darBulkCoLeadDeadline').val()].join('|'));
            showPageLoader(); return true;
        }
        function darPrepareAssignAll() {
            if ($('#<%= ddlAssignAllUser.ClientID %>').val() === '0') { toastr.error('Please select a user.'); return false; }
            if (!confirm('Assign all tasks and projects of this user to the selected user?')) { return false; }
            $('#<%= hfAssignAllTaskIds.ClientID %>').val(darIds('#darTaskTable .dar-task-chk'));
            $('#<%= hfAssignAllLeadIds.ClientID %>').val(darIds('.dar-lead-chk'));
            $('#<%= hfAssignAllCoLeadIds.ClientID %>').val(darIds('.dar-colead-chk'));
            showPageLoader(); return true;
        }
        function darRowAssignee(btn) {
            var tr = $(btn).closest('tr'), ddl = tr.find('.dar-assignee');
            if (ddl.val() === '0') { toastr.error('Please select a user.'); return; }
            $('#<%= hfRowUpdate.ClientID %>').val([tr.data('id'), 'assignee', ddl.val(), ddl.find('option:selected').text()].join('|'));
            showPageLoader(); $('#<%= btnRowUpdate.ClientID %>').click();
        }
        function darRowDeadline(btn) {
            var tr = $(btn).closest('tr');
            $('#<%= hfRowUpdate.ClientID %>').val([tr.data('id'), 'deadline', tr.find('.dar-deadline').val()].join('|'));
            showPageLoader(); $('#<%= btnRowUpdate.ClientID %>').click();
        }
        function darProjectRow(btn, mode) {
            var tr = $(btn).closest('tr'), ddl = tr.find('.dar-proj-user');
            var uid = ddl.val() === '0' ? '' : ddl.val();
            $('#<%= hfProjectUpdate.ClientID %>').val([tr.data('project'), mode, uid, uid ? ddl.find('option:selected').text() : '', tr.find('.dar-proj-deadline').val()].join('|'));
            showPageLoader(); $('#<%= btnProjectUpdate.ClientID %>').click();
        }
        window.darFilterTasks = function () {
            var text = ($('#<%= txtTaskSearch.ClientID %>').val() || '').toLowerCase();
            var status = $('#<%= ddlTaskStatus.ClientID %>').val() || '';
            var category = $('#<%= ddlTaskCategory.ClientID %>').length ? ($('#<%= ddlTaskCategory.ClientID %>').val() || '') : '';
            $('#darTaskTable .dar-task-row').each(function () {
                var tr = $(this);
                var ok = (!text || tr.text().toLowerCase().indexOf(text) >= 0)
                    && (!status || String(tr.data('status')) === status)
                    && (!category || String(tr.attr('data-category')) === category);
                tr.toggle(ok);
            });
        };
        window.darActivateTab = function (name) {
            var btn = document.getElementById(name === 'projects' ? 'darTabProjects' : 'darTabTasks');
            if (btn && window.bootstrap) { bootstrap.Tab.getOrCreateInstance(btn).show(); }
        };
        window.darMarkRowUpdated = function (id) {
            $('tr[data-project="' + id + '"], tr[data-id="' + id + '"]').addClass('dar-updated');
        };
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } window.darFilterTasks(); });
    </script>
</asp:Content>
