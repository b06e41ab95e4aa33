<%@ Page Title="Firm Directory" Language="C#" AutoEventWireup="true" CodeBehind="FirmDirectoryDetail.aspx.cs" Inherits="ElreDor.FirmDirectory.FirmDirectoryDetail" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Firm Directory</h4>
            <a href="FirmDirectory.aspx" class="btn btn-primary btn-sm"><i class="fa fa-plus"></i> Add User</a>
        </div>
        <div class="table-responsive">
            <table id="firmUserTable" class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr>
                        <th>Name</th>
                        <th>Preferred name</th>
                        <th>Email</th>
                        <th>Job title</th>
                        <th>Business contact</th>
                        <th>Mobile</th>
                        <th>Location</th>
                        <th>Role</th>
                        <th>Account</th>
                        <th>Actions</th>
                    </tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("User_Name"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Preferred_name"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Email_Id"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("JobTitle"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("BusinessContact"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("MobileContact"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("BusinessAddress"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Role"))) %></td>
                                <td><%# IsLockedRow(Container.DataItem) ? "<span class='badge bg-danger'>Locked</span>" : "<span class='badge bg-success'>Active</span>" %></td>
                                <td class="text-nowrap">
                                    <a href='FirmDirectory.aspx?User_Id=<%# Eval("User_Id") %>' class="btn btn-sm btn-outline-primary" title="Edit"><i class="fa fa-pencil"></i></a>
                                    <button type="button" class="btn btn-sm btn-outline-warning btn-lock" title='<%# IsLockedRow(Container.DataItem) ? "Unlock account" : "Lock account" %>'
                                        data-user='<%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Email_Id"))) %>' data-lock='<%# IsLockedRow(Container.DataItem) ? "false" : "true" %>'>
                                        <i class='<%# IsLockedRow(Container.DataItem) ? "fa fa-unlock" : "fa fa-lock" %>'></i></button>
                                    <button type="button" class="btn btn-sm btn-outline-info btn-reset" title="Reset security access"
                                        data-id='<%# Eval("User_Id") %>' data-email='<%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Email_Id"))) %>' data-name='<%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("User_Name"))) %>'><i class="fa fa-key"></i></button>
                                    <a href='DeactivateAndReassign.aspx?User_Id=<%# Eval("User_Id") %>' class="btn btn-sm btn-outline-danger" title="Deactivate and reassign"><i class="fa fa-user-times"></i></a>
                                </td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>

    <asp:HiddenField ID="hfUserId" runat="server" />
    <asp:HiddenField ID="hfSelectedUser" runat="server" />
    <asp:HiddenField ID="hfLockStatus" runat="server" />
    <asp:HiddenField ID="hfResetUserId" runat="server" />
    <asp:HiddenField ID="hfResetUserEmail" runat="server" />
    <asp:HiddenField ID="hfResetUserName" runat="server" />
    <div class="d-none">
        <asp:Button ID="btnToggleLock" runat="server" Text="Toggle lock" OnClick="btnToggleLock_Click" />
        <asp:Button ID="btnResetSecurityAccess" runat="server" Text="Reset security access" OnClick="btnResetSecurityAccess_Click" />
    </div>

    <script runat="server">
        protected bool IsLockedRow(object dataItem)
        {
            System.Data.DataRow row = ((System.Data.DataRowView)dataItem).Row;
            foreach (string col in new[] { "AccountLocked", "IsLocked", "IsAccountLocked" })
            {
                if (row.Table.Columns.Contains(col) && row[col] != DBNull.Value)
                    return Convert.ToBoolean(row[col]);
            }
            return false;
        }
    </script>
    <script type="text/javascript">
        $(function () {
            if (typeof hidePageLoader === 'function') { hidePageLoader(); }
            $('#firmUserTable').on('click', '.btn-lock', function () {
                var lock = $(this).data('lock') === true || $(this).data('lock') === 'true';
                if (!confirm(lock ? 'Lock this account?' : 'Unlock this account?')) { return; }
                $('#<%= hfSelectedUser.ClientID %>').val($(this).data('user'));
                $('#<%= hfLockStatus.ClientID %>').val(lock ? 'true' : 'false');
                if (typeof showPageLoader === 'function') { showPageLoader(); }
                $('#<%= btnToggleLock.ClientID %>').click();
            });
            $('#firmUserTable').on('click', '.btn-reset', function () {
                if (!confirm('Reset security access for ' + $(this).data('name') + ' and send a new login link?')) { return; }
                $('#<%= hfResetUserId.ClientID %>').val($(this).data('id'));
                $('#<%= hfResetUserEmail.ClientID %>').val($(this).data('email'));
                $('#<%= hfResetUserName.ClientID %>').val($(this).data('name'));
                if (typeof showPageLoader === 'function') { showPageLoader(); }
                $('#<%= btnResetSecurityAccess.ClientID %>').click();
            });
        });
    </script>
</asp:Content>
