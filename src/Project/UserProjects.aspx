<%@ Page Title="My Projects" Language="C#" AutoEventWireup="true" CodeBehind="../UserProjects.aspx.cs" Inherits="ElreDor.UserProjects" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3 flex-wrap gap-2">
            <h4 class="mb-0">My Projects</h4>
            <div class="d-flex gap-2 flex-wrap">
                <button type="button" class="btn btn-outline-primary btn-sm" onclick="return openBulk('#BulkUpdateModal');"><i class="fa fa-user"></i> Lead / Co-Lead</button>
                <button type="button" class="btn btn-outline-primary btn-sm" onclick="return openBulk('#TierUpdateModal');"><i class="fa fa-users"></i> Tiers</button>
                <button type="button" class="btn btn-outline-primary btn-sm" onclick="return openBulkTask();"><i class="fa fa-tasks"></i> Assign Task</button>
                <button type="button" class="btn btn-outline-secondary btn-sm" data-bs-toggle="modal" data-bs-target="#ColumnModal"><i class="fa fa-columns"></i> Columns</button>
            </div>
        </div>

        <div class="table-responsive">
            <table id="userProjectsTable" class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr>
                        <th data-key="select"><asp:CheckBox ID="chkAll" runat="server" ClientIDMode="Static" /></th>
                        <th data-key="sn">SN</th>
                        <th data-key="project">Project</th>
                        <th data-key="client">Client</th>
                        <th data-key="entity">Entity</th>
                        <th data-key="lead">Lead</th>
                        <th data-key="lead-deadline">Lead Deadline</th>
                        <th data-key="lead-status">Lead Status</th>
                        <th data-key="co-lead">Co-Lead</th>
                        <th data-key="co-lead-deadline">Co-Lead Deadline</th>
                        <th data-key="co-lead-status">Co-Lead Status</th>
                        <th data-key="tier1">Tier 1</th>
                        <th data-key="tier1-deadline">Tier 1 Deadline</th>
                        <th data-key="tier1-status">Tier 1 Status</th>
                        <th data-key="tier2">Tier 2</th>
                        <th data-key="tier2-deadline">Tier 2 Deadline</th>
                        <th data-key="tier2-status">Tier 2 Status</th>
                        <th data-key="tier3">Tier 3</th>
                        <th data-key="tier3-deadline">Tier 3 Deadline</th>
                        <th data-key="tier3-status">Tier 3 Status</th>
                        <th data-key="deadline">Deadline</th>
                        <th data-key="services">Services</th>
                        <th data-key="feedback">Feedback</th>
                        <th data-key="status">Status</th>
                        <th data-key="action">Action</th>
                    </tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr data-project='<%# Eval("Project_id") %>' data-id='<%# Eval("Id") %>' data-service='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %>' data-client='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %>' data-entity='<%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Entity"))) %>'>
                                <td data-key="select"><span class="chkItem"><asp:CheckBox ID="chkRow" runat="server" /></span><asp:HiddenField ID="hfSN" runat="server" Value='<%# Eval("SNumber") %>' /></td>
                                <td data-key="sn"><%# Eval("SNumber") %></td>
                                <td data-key="project"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectName"))) %></td>
                                <td data-key="client"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td data-key="entity"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Entity"))) %></td>
                                <td data-key="lead"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectLead"))) %></td>
                                <td data-key="lead-deadline"><%# Eval("LeadDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td data-key="lead-status"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("LeadStatus"))) %></td>
                                <td data-key="co-lead"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectCoLead"))) %></td>
                                <td data-key="co-lead-deadline"><%# Eval("CoLeadDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td data-key="co-lead-status"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("CoLeadStatus"))) %></td>
                                <td data-key="tier1"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Tier1"))) %></td>
                                <td data-key="tier1-deadline"><%# Eval("Tier1Deadline", "{0:MM/dd/yyyy}") %></td>
                                <td data-key="tier1-status"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Tier1Status"))) %></td>
                                <td data-key="tier2"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Tier2"))) %></td>
                                <td data-key="tier2-deadline"><%# Eval("Tier2Deadline", "{0:MM/dd/yyyy}") %></td>
                                <td data-key="tier2-status"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Tier2Status"))) %></td>
                                <td data-key="tier3"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Tier3"))) %></td>
                                <td data-key="tier3-deadline"><%# Eval("Tier3Deadline", "{0:MM/dd/yyyy}") %></td>
                                <td data-key="tier3-status"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Tier3Status"))) %></td>
                                <td data-key="deadline"><%# Eval("DeadlineDate", "{0:MM/dd/yyyy}") %></td>
                                <td data-key="services"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %></td>
                                <td data-key="feedback"><a href='ViewProjectFeedback.aspx?projectServiceId=<%# Eval("Id") %>&ProjectId=<%# Eval("Project_id") %>&TaskCategory=<%# HttpUtility.UrlEncode(Eval("Service").ToString()) %>'><%# Eval("FeedbackCount") %> view</a></td>
                                <td data-key="status"><span class="badge bg-secondary"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Status"))) %></span></td>
                                <td data-key="action" class="text-nowrap">
                                    <div class="dropdown">
                                        <button type="button" class="btn btn-sm btn-outline-secondary dropdown-toggle" data-bs-toggle="dropdown">Action</button>
                                        <ul class="dropdown-menu">
                                            <li><a class="dropdown-item" href='Tier.aspx?projectid=<%# Eval("Project_id") %>&service=<%# HttpUtility.UrlEncode(Eval("Service").ToString()) %>&ServiceId=<%# Eval("Id") %>'>Tiers</a></li>
                                            <li><a class="dropdown-item" href='ManageTier.aspx?projectid=<%# Eval("Project_id") %>&service=<%# HttpUtility.UrlEncode(Eval("Service").ToString()) %>&ServiceId=<%# Eval("Id") %>'>Manage Tasks</a></li>
                                            <li><a class="dropdown-item" href='CreateProject.aspx?projectid=<%# Eval("Project_id") %>'>Edit Project</a></li>
                                            <li><hr class="dropdown-divider" /></li>
                                            <li><a class="dropdown-item status-action" href="#" data-btn="btn_substantially">Substantially Completed</a></li>
                                            <li><a class="dropdown-item status-action" href="#" data-btn="btn_approved">Completed</a></li>
                                            <li><a class="dropdown-item status-action" href="#" data-btn="btn_Pause">Pause</a></li>
                                            <li><a class="dropdown-item status-action" href="#" data-btn="btn_Suspend">Suspend</a></li>
                                            <li><a class="dropdown-item status-action" href="#" data-btn="btn_Active">Activate</a></li>
                                        </ul>
                                    </div>
                                </td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>

        <div style="display:none">
            <asp:Button ID="btn_substantially" runat="server" ClientIDMode="Static" OnClick="btnsubstantiallyComplete_Click" CausesValidation="false" />
            <asp:Button ID="btn_approved" runat="server" ClientIDMode="Static" OnClick="btnComplete_Click" CausesValidation="false" />
            <asp:Button ID="btn_Pause" runat="server" ClientIDMode="Static" OnClick="btnPause_Click" CausesValidation="false" />
            <asp:Button ID="btn_Suspend" runat="server" ClientIDMode="Static" OnClick="btnSuspend_Click" CausesValidation="false" />
            <asp:Button ID="btn_Active" runat="server" ClientIDMode="Static" OnClick="btnActive_Click" CausesValidation="false" />
        </div>
        <asp:HiddenField ID="hiddenCommandArgument" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnId" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hdnProjectId" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedIds" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedServices" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedServiceSingle" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedClients" runat="server" ClientIDMode="Static" />
        <asp:HiddenField ID="hfSelectedEntities" runat="server" ClientIDMode="Static" />
    </div>

    <div class="modal fade" id="BulkUpdateModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Change Lead / Co-Lead</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="mb-2"><asp:Label ID="lblProjectLead" runat="server" Text="Lead" CssClass="form-label" /><asp:DropDownList ID="ddlProjectLead" runat="server" CssClass="form-select" />
                    <asp:RequiredFieldValidator ID="rfvProjectLead" runat="server" ControlToValidate="ddlProjectLead" InitialValue="0" Enabled="false" ValidationGroup="Bulk" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Select a lead." /></div>
                <div class="mb-2"><asp:Label ID="lblLeadDeadline" runat="server" Text="Lead Deadline (MM/dd/yyyy)" CssClass="form-label" /><asp:TextBox ID="txtLeadDeadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtLeadDeadline" Enabled="false" ValidationGroup="Bulk" Display="Dynamic" CssClass="text-danger small" ErrorMessage="Enter a deadline." /></div>
                <div class="mb-2"><asp:Label ID="lblProjectCoLead" runat="server" Text="Co-Lead" CssClass="form-label" /><asp:DropDownList ID="ddlProjectCoLead" runat="server" CssClass="form-select" /></div>
                <div class="mb-2"><asp:Label ID="lblcoLeadDeadline" runat="server" Text="Co-Lead Deadline (MM/dd/yyyy)" CssClass="form-label" /><asp:TextBox ID="txtcoLeadDeadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" /></div>
            </div>
            <div class="modal-footer"><asp:Button ID="btnBulkUpdate" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnBulkUpdate_Click" ValidationGroup="Bulk" OnClientClick="return collectSelection();" /></div>
        </div></div>
    </div>

    <div class="modal fade" id="TierUpdateModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Set Tiers</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="row g-2">
                    <div class="col-7"><asp:Label ID="lblTier1" runat="server" Text="Tier 1" CssClass="form-label" /><asp:DropDownList ID="ddlTier1User" runat="server" CssClass="form-select" />
                        <asp:RequiredFieldValidator ID="rfvddlTier1User" runat="server" ControlToValidate="ddlTier1User" InitialValue="0" Enabled="false" ValidationGroup="Tier" Display="Dynamic" /></div>
                    <div class="col-5"><asp:Label ID="lblTier1Deadline" runat="server" Text="Deadline" CssClass="form-label" /><asp:TextBox ID="txtTier1Deadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" />
                        <asp:RequiredFieldValidator ID="rfvTier1Deadline" runat="server" ControlToValidate="txtTier1Deadline" Enabled="false" ValidationGroup="Tier" Display="Dynamic" /></div>
                    <div class="col-7"><asp:Label ID="lblTier2" runat="server" Text="Tier 2" CssClass="form-label" /><asp:DropDownList ID="ddlTier2User" runat="server" CssClass="form-select" />
                        <asp:RequiredFieldValidator ID="rfvddlTier2User" runat="server" ControlToValidate="ddlTier2User" InitialValue="0" Enabled="false" ValidationGroup="Tier" Display="Dynamic" /></div>
                    <div class="col-5"><asp:Label ID="lblTier2Deadline" runat="server" Text="Deadline" CssClass="form-label" /><asp:TextBox ID="txtTier2Deadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" />
                        <asp:RequiredFieldValidator ID="rfvTier2Deadline" runat="server" ControlToValidate="txtTier2Deadline" Enabled="false" ValidationGroup="Tier" Display="Dynamic" /></div>
                    <div class="col-7"><asp:Label ID="lblTier3" runat="server" Text="Tier 3" CssClass="form-label" /><asp:DropDownList ID="ddlTier3User" runat="server" CssClass="form-select" />
                        <asp:RequiredFieldValidator ID="rfvddlTier3User" runat="server" ControlToValidate="ddlTier3User" InitialValue="0" Enabled="false" ValidationGroup="Tier" Display="Dynamic" /></div>
                    <div class="col-5"><asp:Label ID="lblTier3Deadline" runat="server" Text="Deadline" CssClass="form-label" /><asp:TextBox ID="txtTier3Deadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" />
                        <asp:RequiredFieldValidator ID="rfvTier3Deadline" runat="server" ControlToValidate="txtTier3Deadline" Enabled="false" ValidationGroup="Tier" Display="Dynamic" /></div>
                </div>
            </div>
            <div class="modal-footer"><asp:Button ID="btnTierUpdate" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnTierUpdate_Click" ValidationGroup="Tier" OnClientClick="return collectSelection();" /></div>
        </div></div>
    </div>

    <div class="modal fade" id="AssignBulkTaskModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Assign Task</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="mb-2"><asp:Label ID="lblNewTask" runat="server" Text="Task" CssClass="form-label" /><asp:DropDownList ID="ddlNewTask" runat="server" CssClass="form-select" /></div>
                <div class="mb-2"><asp:Label ID="lblUser" runat="server" Text="User" CssClass="form-label" /><asp:DropDownList ID="ddlTaskUser" runat="server" CssClass="form-select" /></div>
                <div class="mb-2"><asp:Label ID="lblDeadline" runat="server" Text="Deadline (MM/dd/yyyy)" CssClass="form-label" /><asp:TextBox ID="ddlTaskDeadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" /></div>
            </div>
            <div class="modal-footer"><asp:Button ID="btnAssignBulkTask" runat="server" Text="Assign" CssClass="btn btn-primary" OnClick="btnAssignBulkTask_Click" CausesValidation="false" /></div>
        </div></div>
    </div>

    <div class="modal fade" id="ColumnModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Columns</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body"><table class="table table-sm" id="columnChooser"><thead><tr><th>Show</th><th>Column</th><th>Order</th><th>Width</th></tr></thead><tbody></tbody></table></div>
            <div class="modal-footer"><button type="button" class="btn btn-primary" id="btnSaveColumns">Save</button></div>
        </div></div>
    </div>

    <script>
        var upColumns = [];
        function selectedRows() { return $('#userProjectsTable tbody tr').filter(function () { return $(this).find('.chkItem input').is(':checked'); }); }
        function uniq(a) { return a.filter(function (v, i) { return v !== '' && a.indexOf(v) === i; }); }
        function collectSelection() {
            var rows = selectedRows();
            if (!rows.length) { toastr.error('Please select at least one project.'); return false; }
            var ids = [], services = [], clients = [], entities = [];
            rows.each(function () { ids.push(String($(this).data('project'))); services.push(String($(this).data('service'))); clients.push(String($(this).data('client'))); entities.push(String($(this).data('entity'))); });
            services = uniq(services);
            $('#hfSelectedIds').val(uniq(ids).join(','));
            $('#hfSelectedServices').val(services.join(','));
            $('#hfSelectedServiceSingle').val(services.length === 1 ? services[0] : '');
            $('#hfSelectedClients').val(uniq(clients).join(','));
            $('#hfSelectedEntities').val(uniq(entities).join(','));
            return true;
        }
        function openBulk(modal) { if (!collectSelection()) return false; $(modal).modal('show'); return false; }
        function openBulkTask() { if (!collectSelection()) return false; showPageLoader(); __doPostBack('BindBulkTaskDropdown', ''); return false; }
        $(document).on('change', '#chkAll', function () { $('#userProjectsTable .chkItem input').prop('checked', this.checked); });
        $(document).on('click', '.status-action', function (e) {
            e.preventDefault();
            var tr = $(this).closest('tr');
            $('#hiddenCommandArgument').val(tr.data('service'));
            $('#hdnId').val(tr.data('id'));
            $('#hdnProjectId').val(tr.data('project'));
            showPageLoader();
            $('#' + $(this).data('btn')).click();
        });

        function applyColumns() {
            var cols = upColumns.slice().sort(function (a, b) { return a.SortOrder - b.SortOrder; });
            $('#userProjectsTable tr').each(function () {
                var tr = $(this);
                cols.forEach(function (c) {
                    var cell = tr.children('[data-key="' + c.Key + '"]');
                    cell.appendTo(tr).toggle(!!c.IsVisible);
                    if (c.WidthPx) cell.css('min-width', c.WidthPx + 'px');
                });
            });
            var body = $('#columnChooser tbody').empty();
            cols.forEach(function (c) {
                body.append('<tr data-key="' + c.Key + '"><td><input type="checkbox" class="col-vis"' + (c.IsVisible ? ' checked' : '') + '></td><td>' + c.Title +
                    '</td><td><input type="number" class="form-control form-control-sm col-order" value="' + c.SortOrder + '"></td><td><input type="number" class="form-control form-control-sm col-width" value="' + (c.WidthPx || '') + '"></td></tr>');
            });
        }
        function callPage(method, data, done) {
            $.ajax({ type: 'POST', url: 'UserProjects.aspx/' + method, data: JSON.stringify(data || {}), contentType: 'application/json; charset=utf-8', dataType: 'json' })
                .done(function (r) { done(r.d); }).fail(function () { toastr.error('Could not load the column layout.'); });
        }
        $(function () {
            hidePageLoader();
            callPage('GetUserProjectColumns', {}, function (d) { upColumns = d || []; applyColumns(); });
            $('#btnSaveColumns').on('click', function () {
                $('#columnChooser tbody tr').each(function () {
                    var key = $(this).data('key'), c = upColumns.filter(function (x) { return x.Key === key; })[0];
                    c.IsVisible = $(this).find('.col-vis').is(':checked');
                    c.SortOrder = parseInt($(this).find('.col-order').val(), 10) || c.SortOrder;
                    var w = parseInt($(this).find('.col-width').val(), 10); c.WidthPx = isNaN(w) ? null : w;
                });
                callPage('SaveUserProjectColumns', { columns: upColumns }, function (ok) {
                    if (ok) { toastr.success('Columns saved.'); applyColumns(); $('#ColumnModal').modal('hide'); } else { toastr.error('Columns not saved.'); }
                });
            });
        });
    </script>
</asp:Content>
