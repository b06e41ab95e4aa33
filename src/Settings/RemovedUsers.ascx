<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="RemovedUsers.ascx.cs" Inherits="ElreDor.Settings.RemovedUsers" %>
<div class="table-responsive">
    <table class="table table-striped table-bordered table-sm align-middle" id="removedUsersTable">
        <thead class="table-light"><tr><th>Name</th><th>Email</th><th></th></tr></thead>
        <tbody>
            <asp:Repeater ID="Repeater1" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("User_Name"))) %></td>
                        <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Email_Id"))) %></td>
                        <td class="text-end"><button type="button" class="btn btn-sm btn-outline-success btn-reactivate" data-id='<%# Eval("User_Id") %>' data-name='<%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("User_Name"))) %>'><i class="fa fa-undo"></i> Reactivate</button></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </tbody>
    </table>
</div>
<script type="text/javascript">
    $(function () {
        $('#removedUsersTable').on('click', '.btn-reactivate', function () {
            var row = $(this).closest('tr');
            var reason = prompt('Reason for reactivating ' + $(this).data('name') + ':', '');
            if (reason === null) { return; }
            settingsCall('ReactivateUser', { userId: parseInt($(this).data('id'), 10), reason: reason }, function (res) {
                if (res && res.Success) { toastr.success(res.Message); row.remove(); }
                else { toastr.error(res ? res.Message : 'Something went wrong. Please try again.'); }
            });
        });
    });
</script>
