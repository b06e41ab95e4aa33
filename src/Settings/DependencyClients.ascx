<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="DependencyClients.ascx.cs" Inherits="ElreDor.Settings.DependencyClients" %>
<div class="card mb-3">
    <div class="card-body">
        <asp:HiddenField ID="hfDependencyID" runat="server" />
        <div class="row g-2 align-items-end">
            <div class="col-md-6">
                <label class="form-label">Company bucket</label>
                <asp:TextBox ID="txtCompanyBucket" runat="server" CssClass="form-control" MaxLength="200"></asp:TextBox>
            </div>
            <div class="col-md-2">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary w-100" OnClick="btnSave_Click" />
            </div>
        </div>
    </div>
</div>
<asp:GridView ID="gvDependencyClients" runat="server" AutoGenerateColumns="false" DataKeyNames="DependencyID" CssClass="table table-striped table-bordered table-sm align-middle"
    OnRowCommand="gvDependencyClients_RowCommand" EmptyDataText="No dependency clients.">
    <Columns>
        <asp:BoundField DataField="DependencyID" HeaderText="ID" />
        <asp:BoundField DataField="CompanyBucket" HeaderText="Company bucket" />
        <asp:TemplateField HeaderText="">
            <ItemTemplate>
                <asp:LinkButton ID="lnkEditDependency" runat="server" CommandName="EditDependency" CommandArgument='<%# Container.DataItemIndex %>' CssClass="btn btn-sm btn-outline-primary" ToolTip="Edit"><i class="fa fa-pencil"></i></asp:LinkButton>
                <asp:LinkButton ID="lnkDeleteDependency" runat="server" CommandName="DeleteDependency" CommandArgument='<%# Container.DataItemIndex %>' CssClass="btn btn-sm btn-outline-danger" ToolTip="Delete" OnClientClick="return confirm('Delete this dependency client?');"><i class="fa fa-trash"></i></asp:LinkButton>
            </ItemTemplate>
        </asp:TemplateField>
    </Columns>
</asp:GridView>
