<%@ Page Title="Marketing Files" Language="C#" AutoEventWireup="true" CodeBehind="Marketingstuff.aspx.cs" Inherits="ElreDor.Marketing.Marketingstuff" MasterPageFile="~/SiteMaster.Master" %>
<%@ Register TagPrefix="stub" Namespace="ElreDor.Stubs" Assembly="ElreDor" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link rel="stylesheet" href="/lib/jstree/dist/themes/default/style.min.css" />
    <div class="container-fluid py-3">
        <h4 class="mb-3">Marketing Files</h4>

        <div class="card mb-3">
            <div class="card-body">
                <div class="row g-3 align-items-end">
                    <div class="col-md-3">
                        <asp:Label ID="lblProject" runat="server" AssociatedControlID="ddlFolders" CssClass="form-label" Text="Document type"></asp:Label>
                        <asp:DropDownList ID="ddlFolders" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlFolders_SelectedIndexChanged"></asp:DropDownList>
                    </div>
                    <div class="col-md-3">
                        <asp:Label ID="Label2" runat="server" AssociatedControlID="ddlSubFolders" CssClass="form-label" Text="Folder"></asp:Label>
                        <asp:DropDownList ID="ddlSubFolders" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlSubFolders_SelectedIndexChanged" onchange="if (!docSubFolderChanged(this)) return false;"></asp:DropDownList>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="Label1" runat="server" AssociatedControlID="fileUploader" CssClass="form-label" Text="Files"></asp:Label>
                        <stub:MultiFileUpload ID="fileUploader" runat="server" AllowMultiple="true" CssClass="form-control" />
                    </div>
                    <div class="col-md-2">
                        <asp:Button ID="btnUpload" runat="server" Text="Upload" CssClass="btn btn-primary w-100" OnClick="btnUpload_Click" OnClientClick="showPageLoader();" />
                    </div>
                </div>
                <div id="DivError" runat="server" class="text-danger mt-2"></div>
            </div>
        </div>

        <div class="row">
            <div class="col-md-3">
                <div class="card mb-3">
                    <div class="card-header">Folders</div>
                    <div class="card-body">
                        <button type="button" class="btn btn-sm btn-outline-secondary" id="btnOpenRename" onclick="openRenameModal();"><i class="fa fa-pencil"></i> Rename folder</button>
                    </div>
                </div>
            </div>
            <div class="col-md-9">
                <div class="d-flex gap-2 mb-2">
                    <button type="button" class="btn btn-sm btn-outline-primary" onclick="openBulkModal('move');"><i class="fa fa-arrows"></i> Move selected</button>
                    <button type="button" class="btn btn-sm btn-outline-primary" onclick="openBulkModal('copy');"><i class="fa fa-copy"></i> Copy selected</button>
                    <asp:Button ID="btnBulkRemove" runat="server" Text="Remove selected" CssClass="btn btn-sm btn-outline-danger" OnClick="btnBulkRemove_Click" OnClientClick="return collectBulkIds() &amp;&amp; confirm('Remove the selected documents?');" />
                </div>
                <div class="table-responsive">
                    <table class="table table-striped table-bordered table-sm align-middle" id="docTable">
                        <thead class="table-light">
                            <tr>
                                <th><asp:CheckBox ID="chkAll" runat="server" onclick="toggleAllRows(this);" /></th>
                                <th>File</th>
                                <th>Path</th>
                                <th>Resolution</th>
                                <th>Uploaded by</th>
                                <th>Uploaded</th>
                                <th>Actions</th>
                            </tr>
                        </thead>
                        <tbody>
                            <asp:Repeater ID="Repeater1" runat="server">
                                <ItemTemplate>
                                    <tr>
                                        <td><input type="checkbox" class="row-check" value='<%# Eval("DocumentID") %>' /></td>
                                        <td><a href='/Marketing/Download.ashx?path=<%# HttpUtility.UrlEncode(Eval("FilePath").ToString()) %>&amp;mode=view' target="_blank"><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("FileName"))) %></a></td>
                                        <td class="small text-muted"><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("FilePath"))) %></td>
                                        <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("ImageResolution"))) %></td>
                                        <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("UploadedBy"))) %></td>
                                        <td><%# Eval("UploadedDate", "{0:MM/dd/yyyy}") %></td>
                                        <td class="text-nowrap">
                                            <a class="btn btn-sm btn-outline-secondary" title="Download" href='/Marketing/Download.ashx?path=<%# HttpUtility.UrlEncode(Eval("FilePath").ToString()) %>'><i class="fa fa-download"></i></a>
                                            <button type="button" class="btn btn-sm btn-outline-danger btn-delete-doc" title="Delete" data-id='<%# Eval("DocumentID") %>' data-path='<%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("FilePath"))) %>'><i class="fa fa-trash"></i></button>
                                        </td>
                                    </tr>
                                </ItemTemplate>
                            </asp:Repeater>
                        </tbody>
                    </table>
                </div>
            </div>
        </div>
    </div>

    <!-- New folder -->
    <div class="modal fade" id="newFolderModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Create new folder</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <label class="form-label">Folder name</label>
                <asp:TextBox ID="txtNewFolderName" runat="server" CssClass="form-control" MaxLength="100"></asp:TextBox>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnCreateFolder" runat="server" Text="Create" CssClass="btn btn-primary" OnClick="btnCreateFolder_Click" />
            </div>
        </div></div>
    </div>

    <!-- New sub folder -->
    <div class="modal fade" id="newSubFolderModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Create new sub folder</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <asp:Label ID="Label3" runat="server" AssociatedControlID="ddlSubFolders_Sub" CssClass="form-label" Text="Parent folder"></asp:Label>
                <asp:DropDownList ID="ddlSubFolders_Sub" runat="server" CssClass="form-select mb-2"></asp:DropDownList>
                <label class="form-label">Sub folder name</label>
                <asp:TextBox ID="txtNewSubFolderName" runat="server" CssClass="form-control" MaxLength="100"></asp:TextBox>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnCreateSubFolder" runat="server" Text="Create" CssClass="btn btn-primary" OnClick="btnCreateSubFolder_Click" />
            </div>
        </div></div>
    </div>

    <!-- Rename folder -->
    <div class="modal fade" id="renameFolderModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Rename folder <span id="renameFolderLabel" class="text-muted small"></span></h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <label class="form-label">Folder</label>
                <select id="renameFolderSelect" class="form-select mb-2"></select>
                <label class="form-label">New name</label>
                <asp:TextBox ID="txtRenameFolderName" runat="server" CssClass="form-control" MaxLength="100"></asp:TextBox>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnRenameFolder" runat="server" Text="Rename" CssClass="btn btn-primary" OnClick="btnRenameFolder_Click" />
            </div>
        </div></div>
    </div>

    <!-- Bulk move / copy -->
    <div class="modal fade" id="bulkModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title" id="bulkModalTitle">Move documents</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <label class="form-label">Target folder</label>
                <asp:DropDownList ID="ddlBulkTargetFolder" runat="server" CssClass="form-select"></asp:DropDownList>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnBulkApply" runat="server" Text="Apply" CssClass="btn btn-primary" OnClick="btnBulkApply_Click" OnClientClick="return collectBulkIds();" />
            </div>
        </div></div>
    </div>

    <!-- Delete one -->
    <div class="modal fade" id="deleteModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Delete document</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">Delete <strong id="deleteFileLabel"></strong>?</div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnConfirmDelete" runat="server" Text="Delete" CssClass="btn btn-danger" OnClick="btnConfirmDelete_Click" />
            </div>
        </div></div>
    </div>

    <asp:HiddenField ID="hfSelectedID" runat="server" />
    <asp:HiddenField ID="hfFilePath" runat="server" />
    <asp:HiddenField ID="hfFolderToRename" runat="server" />
    <asp:HiddenField ID="hfBulkSelectedIds" runat="server" />
    <asp:HiddenField ID="hfBulkAction" runat="server" />

    <script src="/lib/jstree/dist/jstree.min.js"></script>
    <script type="text/javascript">
        function docSubFolderChanged(ddl) {
            if (ddl.value === 'CREATE_NEW_SUB') {
                bootstrap.Modal.getOrCreateInstance(document.getElementById('newSubFolderModal')).show();
                return false;
            }
            return true;
        }
        function toggleAllRows(chk) {
            $('#docTable .row-check').prop('checked', chk.checked);
        }
        function collectBulkIds() {
            var ids = $('#docTable .row-check:checked').map(function () { return this.value; }).get();
            $('#<%= hfBulkSelectedIds.ClientID %>').val(ids.join(','));
            if (ids.length === 0) { toastr.error('Please select at least one document.'); return false; }
            return true;
        }
        function openBulkModal(action) {
            $('#<%= hfBulkAction.ClientID %>').val(action);
            $('#bulkModalTitle').text(action === 'move' ? 'Move documents' : 'Copy documents');
            bootstrap.Modal.getOrCreateInstance(document.getElementById('bulkModal')).show();
        }
        function fillRenameSelect() {
            var sel = $('#renameFolderSelect').empty();
            $('#<%= ddlSubFolders.ClientID %> option').each(function () {
                var v = this.value;
                if (v && v !== 'CREATE_NEW' && v !== 'CREATE_NEW_SUB' && v.indexOf('/') > 0) { sel.append($('<option>').val(v).text(v)); }
            });
            var cur = $('#<%= hfFolderToRename.ClientID %>').val();
            if (cur) { sel.val(cur); }
            $('#<%= hfFolderToRename.ClientID %>').val(sel.val() || '');
        }
        function openRenameModal() {
            fillRenameSelect();
            bootstrap.Modal.getOrCreateInstance(document.getElementById('renameFolderModal')).show();
        }
        $(function () {
            if (typeof hidePageLoader === 'function') { hidePageLoader(); }
            $('#renameFolderSelect').on('change', function () { $('#<%= hfFolderToRename.ClientID %>').val(this.value); });
            $('#docTable').on('click', '.btn-delete-doc', function () {
                $('#<%= hfSelectedID.ClientID %>').val($(this).data('id'));
                $('#<%= hfFilePath.ClientID %>').val($(this).data('path'));
                $('#deleteFileLabel').text($(this).data('path'));
                bootstrap.Modal.getOrCreateInstance(document.getElementById('deleteModal')).show();
            });
        });
    </script>
</asp:Content>
