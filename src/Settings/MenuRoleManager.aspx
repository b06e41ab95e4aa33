<%@ Page Title="Menu Role Manager" Language="C#" AutoEventWireup="true" CodeBehind="MenuRoleManager.aspx.cs" Inherits="ElreDor.Settings.MenuRoleManager" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Sidebar Menus and Roles</h4>
        <div class="row g-3">
            <div class="col-lg-6">
                <div class="card h-100">
                    <div class="card-header">Menu item</div>
                    <div class="card-body">
                        <asp:HiddenField ID="hfEditingMenuId" runat="server" />
                        <div class="row g-2">
                            <div class="col-md-6"><label class="form-label">Menu ID</label><asp:TextBox ID="txtMenuId" runat="server" CssClass="form-control" MaxLength="100"></asp:TextBox></div>
                            <div class="col-md-6"><label class="form-label">Parent menu</label><asp:DropDownList ID="ddlParentMenu" runat="server" CssClass="form-select"></asp:DropDownList></div>
                            <div class="col-md-6"><label class="form-label">Title</label><asp:TextBox ID="txtMenuTitle" runat="server" CssClass="form-control" MaxLength="200"></asp:TextBox></div>
                            <div class="col-md-6"><label class="form-label">URL</label><asp:TextBox ID="txtMenuUrl" runat="server" CssClass="form-control" MaxLength="500"></asp:TextBox></div>
                            <div class="col-md-4"><label class="form-label">Icon class</label><asp:TextBox ID="txtIconClass" runat="server" CssClass="form-control"></asp:TextBox></div>
                            <div class="col-md-4"><label class="form-label">CSS class</label><asp:TextBox ID="txtCssClass" runat="server" CssClass="form-control"></asp:TextBox></div>
                            <div class="col-md-4"><label class="form-label">Sort order</label><asp:TextBox ID="txtSortOrder" runat="server" CssClass="form-control"></asp:TextBox></div>
                            <div class="col-12 d-flex gap-4">
                                <asp:CheckBox ID="chkIsActive" runat="server" Text=" Active" Checked="true" />
                                <asp:CheckBox ID="chkOpenInNewTab" runat="server" Text=" Open in new tab" />
                                <asp:CheckBox ID="chkRequiresPermission" runat="server" Text=" Requires permission" Checked="true" />
                            </div>
                        </div>
                    </div>
                    <div class="card-footer d-flex gap-2">
                        <asp:Button ID="btnSaveMenu" runat="server" Text="Save menu" CssClass="btn btn-primary" OnClick="btnSaveMenu_Click" />
                        <asp:Button ID="btnClearMenu" runat="server" Text="New / clear" CssClass="btn btn-outline-secondary" OnClick="btnClearMenu_Click" CausesValidation="false" />
                    </div>
                </div>
            </div>
            <div class="col-lg-6">
                <div class="card h-100">
                    <div class="card-header">Role access</div>
                    <div class="card-body">
                        <label class="form-label">Menu</label>
                        <asp:DropDownList ID="ddlAssignMenu" runat="server" CssClass="form-select mb-3" AutoPostBack="true" OnSelectedIndexChanged="ddlAssignMenu_SelectedIndexChanged"></asp:DropDownList>
                        <asp:CheckBoxList ID="cblRoles" runat="server" RepeatDirection="Vertical" CellPadding="3"></asp:CheckBoxList>
                    </div>
                    <div class="card-footer">
                        <asp:Button ID="btnSaveRoleAccess" runat="server" Text="Save role access" CssClass="btn btn-primary" OnClick="btnSaveRoleAccess_Click" />
                    </div>
                </div>
            </div>
        </div>
        <div class="table-responsive mt-3">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light"><tr><th>Menu ID</th><th>Parent</th><th>Title</th><th>URL</th><th>Order</th><th>Active</th><th></th></tr></thead>
                <tbody>
                    <asp:Repeater ID="rptMenus" runat="server" OnItemCommand="rptMenus_ItemCommand">
                        <ItemTemplate>
                            <tr>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("MenuId"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Col(Container.DataItem, "ParentMenuId"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("MenuTitle"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Col(Container.DataItem, "MenuUrl"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Col(Container.DataItem, "SortOrder"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Col(Container.DataItem, "IsActive"))) %></td>
                                <td><asp:LinkButton ID="lnkEditMenu" runat="server" CommandName="EditMenu" CommandArgument='<%# Eval("MenuId") %>' CssClass="btn btn-sm btn-outline-primary"><i class="fa fa-pencil"></i></asp:LinkButton></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
    <script runat="server">
        protected object Col(object dataItem, string column)
        {
            System.Data.DataRow row = ((System.Data.DataRowView)dataItem).Row;
            return row.Table.Columns.Contains(column) ? row[column] : "";
        }
    </script>
    <script type="text/javascript">
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } });
    </script>
</asp:Content>
