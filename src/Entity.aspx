<%@ Page Title="Entities" Language="C#" AutoEventWireup="true" CodeBehind="Entity.aspx.cs" Inherits="ElreDor.Entity" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <nav aria-label="breadcrumb">
            <ol class="breadcrumb">
                <asp:Repeater ID="BreadcrumbRepeater" runat="server" OnItemCommand="BreadcrumbRepeater_ItemCommand">
                    <ItemTemplate>
                        <li class="breadcrumb-item">
                            <asp:LinkButton ID="lnkCrumb" runat="server" CommandName="Navigate" CommandArgument='<%# Eval("EntityID") %>' Text='<%# Server.HtmlEncode(Convert.ToString(Eval("EntityName"))) %>'></asp:LinkButton>
                        </li>
                    </ItemTemplate>
                </asp:Repeater>
            </ol>
        </nav>
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Entities</h4>
            <a href="EntitySubEntity.aspx" class="btn btn-primary btn-sm"><i class="fa fa-plus"></i> Add Entity</a>
        </div>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr>
                        <th>#</th><th>Name</th><th>Type</th><th>EIN/SSN</th><th>Entity Type</th><th>Tax Year End</th><th>Status</th><th>Sub-entities</th><th>Actions</th>
                    </tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server" OnItemCommand="EntityRepeater_ItemCommand">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("EntityID") %></td>
                                <td><asp:LinkButton ID="lnkSelect" runat="server" CommandName="Select" CommandArgument='<%# Eval("EntityID") %>' Text='<%# Server.HtmlEncode(Convert.ToString(Eval("EntityName"))) %>'></asp:LinkButton></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Type"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Number"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("TypeOfEntity"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("TaxYearEnd"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("LifecycleStage"))) %></td>
                                <td><%# Eval("ChildCount") %></td>
                                <td class="text-nowrap">
                                    <a href='EntitySubEntity.aspx?entityid=<%# Eval("EntityID") %>' class="btn btn-sm btn-outline-primary" title="Edit"><i class="fa fa-pencil"></i></a>
                                    <button type="button" class="btn btn-sm btn-outline-danger delete-entity" title="Delete"
                                        data-id='<%# Eval("EntityID") %>' data-name='<%# Server.HtmlEncode(Convert.ToString(Eval("EntityName"))) %>'><i class="fa fa-trash"></i></button>
                                </td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>

    <div class="modal fade" id="deleteModal" tabindex="-1">
        <div class="modal-dialog">
            <div class="modal-content">
                <div class="modal-header">
                    <h5 class="modal-title">Delete entity</h5>
                    <button type="button" class="btn-close" data-bs-dismiss="modal"></button>
                </div>
                <div class="modal-body">Delete <strong id="deleteName"></strong> and all its sub-entities?</div>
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
            $(document).on('click', '.delete-entity', function () {
                $('#hfSelectedID').val($(this).data('id'));
                $('#deleteName').text($(this).data('name'));
                bootstrap.Modal.getOrCreateInstance(document.getElementById('deleteModal')).show();
            });
        });
    </script>
</asp:Content>
