<%@ Page Title="User Permissions" Language="C#" AutoEventWireup="true" CodeBehind="UserPermissions.aspx.cs" Inherits="ElreDor.Settings.UserPermissions" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">User Permissions</h4>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light"><tr><th>Name</th><th>Email</th><th style="width:240px">Role</th></tr></thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound">
                        <ItemTemplate>
                    <tr>
                        <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("User_Name"))) %></td>
                        <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Email_Id"))) %></td>
                        <td>
                            <asp:HiddenField ID="hfUserId" runat="server" Value='<%# Eval("User_Id") %>' />
                            <asp:HiddenField ID="hfUserEmail" runat="server" Value='<%# Eval("Email_Id") %>' />
                            <asp:DropDownList ID="ddlUserRole" runat="server" CssClass="form-select form-select-sm" AutoPostBack="true" OnSelectedIndexChanged="ddlUserRole_SelectedIndexChanged"></asp:DropDownList>
                        </td>
                    </tr>
                </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
    <script type="text/javascript">
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } });
    </script>
</asp:Content>
