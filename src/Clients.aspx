<%@ Page Title="Clients" Language="C#" AutoEventWireup="true" CodeBehind="Clients.aspx.cs" Inherits="ElreDor.Clients" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Clients</h4>
            <div class="d-flex gap-2">
                <a href="AddClient.aspx" class="btn btn-primary btn-sm"><i class="fa fa-plus"></i> Add Client</a>
                <button type="button" class="btn btn-outline-secondary btn-sm" data-bs-toggle="modal" data-bs-target="#fileUploadModal"><i class="fa fa-upload"></i> Import</button>
            </div>
        </div>

        <div id="dvDuplicate" runat="server" visible="false" class="alert alert-warning">
            <asp:Label ID="lblDuplicate" runat="server"></asp:Label>
        </div>

        <div class="table-responsive">
            <table id="clientTable" class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr>
                        <th>#</th>
                        <th>Client</th>
                        <th>Type</th>
                        <th>SSN/EIN</th>
                        <th>Tax Year End</th>
                        <th>Status</th>
                        <th>Contact</th>
                        <th>Phone</th>
                        <th>Email</th>
                        <th>Difficulty</th>
                        <th>Entities</th>
                        <th>Actions</th>
                    </tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("ClientID") %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Type"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Number"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("TaxYearEnd"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("LifecycleStage"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ContactPerson"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Phone"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Email"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("DifficultyType"))) %></td>
                                <td><a href='Entity.aspx?clientid=<%# Eval("ClientID") %>' class="btn btn-link btn-sm p-0"><i class="fa fa-sitemap"></i> <%# Eval("EntityCount") %></a></td>
                                <td class="text-nowrap">
                                    <a href='AddClientIndividual.aspx?clientid=<%# Eval("ClientID") %>' class="btn btn-sm btn-outline-primary" title="Edit"><i class="fa fa-pencil"></i></a>
                                    <button type="button" class="btn btn-sm btn-outline-danger delete-client" title="Delete"
                                        data-id='<%# Eval("ClientID") %>' data-name='<%# Server.HtmlEncode(Convert.ToString(Eval("Client"))) %>'><i class="fa fa-trash"></i></button>
                                </td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>

    <div class="modal fade" id="fileUploadModal" runat="server" ClientIDMode="Static" tabindex="-1">
        <div class="modal-dialog">
            <div class="modal-content">
                <div class="modal-header">
                    <h5 class="modal-title">Import clients from Excel</h5>
                    <button type="button" class="btn-close" data-bs-dismiss="modal"></button>
                </div>
                <div class="modal-body">
                    <asp:FileUpload ID="fileUpload" runat="server" CssClass="form-control" accept=".xlsx,.xls" />
                </div>
                <div class="modal-footer">
                    <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                    <asp:Button ID="btnUpload" runat="server" Text="Upload" CssClass="btn btn-primary" OnClick="btnUpload_Click" OnClientClick="showPageLoader();" />
                </div>
            </div>
        </div>
    </div>

    <div class="modal fade" id="deleteModal" tabindex="-1">
        <div class="modal-dialog">
            <div class="modal-content">
                <div class="modal-header">
                    <h5 class="modal-title">Delete client</h5>
                    <button type="button" class="btn-close" data-bs-dismiss="modal"></button>
                </div>
                <div class="modal-body">
                    Delete <strong><asp:Label ID="lblClientName" runat="server" ClientIDMode="Static"></asp:Label></strong> and all its entities?
                </div>
                <div class="modal-footer">
                    <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                    <asp:Button ID="btnConfirmDelete" runat="server" Text="Delete" CssClass="btn btn-danger" OnClick="btnConfirmDelete_Click" />
                </div>
            </div>
        </div>
    </div>
    <asp:HiddenField ID="hfSelectedID" runat="server" ClientIDMode="Static" />

    <script type="text/javascript">
        $(function () {
            $(document).on('click', '.delete-client', function () {
                $('#hfSelectedID').val($(this).data('id'));
                $('#lblClientName').text($(this).data('name'));
                bootstrap.Modal.getOrCreateInstance(document.getElementById('deleteModal')).show();
            });
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
