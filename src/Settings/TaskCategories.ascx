<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="TaskCategories.ascx.cs" Inherits="ElreDor.Settings.TaskCategories" %>
<div class="card mb-3">
    <div class="card-body">
        <asp:HiddenField ID="hfOriginalCategoryID" runat="server" />
        <div class="row g-2 align-items-end">
            <div class="col-md-2">
                <label class="form-label">Category ID</label>
                <asp:TextBox ID="txtCategoryID" runat="server" CssClass="form-control"></asp:TextBox>
            </div>
            <div class="col-md-6">
                <label class="form-label">Category name</label>
                <asp:TextBox ID="txtCategoryName" runat="server" CssClass="form-control" MaxLength="100"></asp:TextBox>
            </div>
            <div class="col-md-2">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary w-100" OnClick="btnSave_Click" />
            </div>
        </div>
    </div>
</div>
<asp:GridView ID="gvTaskCategories" runat="server" AutoGenerateColumns="false" DataKeyNames="category_id" CssClass="table table-striped table-bordered table-sm align-middle"
    OnRowCommand="gvTaskCategories_RowCommand" EmptyDataText="No task categories.">
    <Columns>
        <asp:BoundField DataField="category_id" HeaderText="ID" />
        <asp:BoundField DataField="category_name" HeaderText="Category" />
        <asp:TemplateField HeaderText="">
            <ItemTemplate>
                <asp:LinkButton ID="lnkEditCategory" runat="server" CommandName="EditCategory" CommandArgument='<%# Container.DataItemIndex %>' CssClass="btn btn-sm btn-outline-primary" ToolTip="Edit"><i class="fa fa-pencil"></i></asp:LinkButton>
                <asp:LinkButton ID="lnkDeleteCategory" runat="server" CommandName="DeleteCategory" CommandArgument='<%# Container.DataItemIndex %>' CssClass="btn btn-sm btn-outline-danger" ToolTip="Delete" OnClientClick="return confirm('Delete this category?');"><i class="fa fa-trash"></i></asp:LinkButton>
            </ItemTemplate>
        </asp:TemplateField>
    </Columns>
</asp:GridView>
