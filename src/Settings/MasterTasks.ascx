<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="MasterTasks.ascx.cs" Inherits="ElreDor.Settings.MasterTasks" %>
<div class="card mb-3">
    <div class="card-body">
        <asp:HiddenField ID="hfOriginalTaskID" runat="server" />
        <div class="row g-2 align-items-end">
            <div class="col-md-2">
                <label class="form-label">Task ID (edit only)</label>
                <asp:TextBox ID="txtTaskID" runat="server" CssClass="form-control"></asp:TextBox>
            </div>
            <div class="col-md-3">
                <label class="form-label">Category</label>
                <asp:DropDownList ID="ddlTaskCategory" runat="server" CssClass="form-select"></asp:DropDownList>
            </div>
            <div class="col-md-3">
                <label class="form-label">Dependency client</label>
                <asp:DropDownList ID="ddlClient" runat="server" CssClass="form-select"></asp:DropDownList>
            </div>
            <div class="col-md-4">
                <label class="form-label">Task description</label>
                <asp:TextBox ID="txtTaskDescription" runat="server" CssClass="form-control" MaxLength="500"></asp:TextBox>
            </div>
            <div class="col-md-2">
                <asp:CheckBox ID="chkIsActive" runat="server" Text=" Active" Checked="true" />
            </div>
            <div class="col-md-2">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary w-100" OnClick="btnSave_Click" />
            </div>
        </div>
    </div>
</div>
<asp:GridView ID="gvTasks" runat="server" AutoGenerateColumns="false" DataKeyNames="TaskID" CssClass="table table-striped table-bordered table-sm align-middle"
    OnRowCommand="gvTasks_RowCommand" EmptyDataText="No master tasks.">
    <Columns>
        <asp:BoundField DataField="TaskID" HeaderText="Task ID" />
        <asp:BoundField DataField="CategoryName" HeaderText="Category" />
        <asp:BoundField DataField="TaskDescription" HeaderText="Description" />
        <asp:BoundField DataField="CompanyBucket" HeaderText="Dependency" />
        <asp:CheckBoxField DataField="Is_Active" HeaderText="Active" />
        <asp:TemplateField HeaderText="">
            <ItemTemplate>
                <asp:LinkButton ID="lnkEditTask" runat="server" CommandName="EditTask" CommandArgument='<%# Container.DataItemIndex %>' CssClass="btn btn-sm btn-outline-primary" ToolTip="Edit"><i class="fa fa-pencil"></i></asp:LinkButton>
            </ItemTemplate>
        </asp:TemplateField>
    </Columns>
</asp:GridView>
