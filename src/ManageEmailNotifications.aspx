<%@ Page Title="Email Notifications" Language="C#" AutoEventWireup="true" CodeBehind="ManageEmailNotifications.aspx.cs" Inherits="ElreDor.ManageEmailNotifications" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Email Notifications</h4>
        <asp:Label ID="lblMessage" runat="server" CssClass="d-block mb-2"></asp:Label>
        <div class="d-flex gap-2 mb-2">
            <asp:LinkButton ID="btnBulkEnable" runat="server" CssClass="btn btn-sm btn-outline-success" OnClick="btnBulkEnable_Click"><i class="fa fa-check"></i> Enable selected</asp:LinkButton>
            <asp:LinkButton ID="btnBulkDisable" runat="server" CssClass="btn btn-sm btn-outline-secondary" OnClick="btnBulkDisable_Click"><i class="fa fa-ban"></i> Disable selected</asp:LinkButton>
            <button type="button" class="btn btn-sm btn-outline-primary" data-bs-toggle="modal" data-bs-target="#bulkUpdateModal"><i class="fa fa-clock-o"></i> Delivery for selected</button>
        </div>
        <asp:GridView ID="gvEmailNotifications" runat="server" AutoGenerateColumns="false" DataKeyNames="NotificationTypeId" CssClass="table table-striped table-bordered table-sm align-middle"
            OnRowDataBound="gvEmailNotifications_RowDataBound" OnRowCommand="gvEmailNotifications_RowCommand" EmptyDataText="No notifications for your role.">
            <Columns>
                <asp:TemplateField HeaderText="">
                    <HeaderTemplate><input type="checkbox" id="chkSelectAll" onclick="$('.row-select input').prop('checked', this.checked);" /></HeaderTemplate>
                    <ItemTemplate><asp:CheckBox ID="chkSelectRow" runat="server" CssClass="row-select" /></ItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="CategoryName" HeaderText="Category" />
                <asp:BoundField DataField="Description" HeaderText="Notification" />
                <asp:TemplateField HeaderText="Status">
                    <ItemTemplate>
                        <asp:LinkButton ID="btnToggle" runat="server" CommandName="Toggle" CommandArgument='<%# Eval("NotificationTypeId") %>'><%# (bool)Eval("IsEnabledForUser") ? "<span class='badge bg-success'>Enabled</span>" : "<span class='badge bg-secondary'>Disabled</span>" %></asp:LinkButton>
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Delivery">
                    <ItemTemplate>
                        <asp:Label ID="lblDeliveryMode" runat="server"></asp:Label>
                        <asp:LinkButton ID="btnEditDelivery" runat="server" CommandName="EditDelivery" CommandArgument='<%# Eval("NotificationTypeId") %>' CssClass="btn btn-sm btn-link" ToolTip="Change delivery"><i class="fa fa-pencil"></i></asp:LinkButton>
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </div>

    <div class="modal fade" id="bulkUpdateModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Delivery for selected notifications</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <label class="form-label">Delivery mode</label>
                <asp:DropDownList ID="ddlBulkDeliveryMode" runat="server" CssClass="form-select mb-2">
                    <asp:ListItem Value="Immediate">Immediately</asp:ListItem>
                    <asp:ListItem Value="Individual">All emails for the day, at a time</asp:ListItem>
                    <asp:ListItem Value="DailyDigest">Daily digest</asp:ListItem>
                    <asp:ListItem Value="WeeklyDigest">Weekly digest</asp:ListItem>
                </asp:DropDownList>
                <label class="form-label">Time (HH:mm)</label>
                <asp:TextBox ID="txtBulkTime" runat="server" CssClass="form-control mb-2" placeholder="HH:mm"></asp:TextBox>
                <label class="form-label">Day (weekly)</label>
                <asp:DropDownList ID="ddlBulkDay" runat="server" CssClass="form-select">
                    <asp:ListItem Value="">--</asp:ListItem>
                    <asp:ListItem Value="1">Monday</asp:ListItem><asp:ListItem Value="2">Tuesday</asp:ListItem><asp:ListItem Value="3">Wednesday</asp:ListItem>
                    <asp:ListItem Value="4">Thursday</asp:ListItem><asp:ListItem Value="5">Friday</asp:ListItem><asp:ListItem Value="6">Saturday</asp:ListItem><asp:ListItem Value="7">Sunday</asp:ListItem>
                </asp:DropDownList>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnApplyBulkUpdate" runat="server" Text="Apply" CssClass="btn btn-primary" OnClick="btnApplyBulkUpdate_Click" />
            </div>
        </div></div>
    </div>

    <div class="modal fade" id="deliveryModeModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Delivery</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <asp:HiddenField ID="hfNotificationTypeId" runat="server" />
                <label class="form-label">Delivery mode</label>
                <asp:DropDownList ID="ddlDeliveryMode" runat="server" CssClass="form-select mb-2" onchange="window.__updateDeliveryModeUI();">
                    <asp:ListItem Value="Immediate">Immediately</asp:ListItem>
                    <asp:ListItem Value="Individual">All emails for the day, at a time</asp:ListItem>
                    <asp:ListItem Value="ScheduledIndividual">Each email at a set time</asp:ListItem>
                    <asp:ListItem Value="DailyDigest">Daily digest</asp:ListItem>
                    <asp:ListItem Value="WeeklyDigest">Weekly digest</asp:ListItem>
                </asp:DropDownList>
                <div id="dmTimeRow">
                    <label class="form-label">Time (HH:mm)</label>
                    <asp:TextBox ID="txtDeliveryTime" runat="server" CssClass="form-control mb-2" placeholder="HH:mm"></asp:TextBox>
                </div>
                <div id="dmWeeklyRow">
                    <label class="form-label">Day</label>
                    <asp:DropDownList ID="ddlDeliveryDay" runat="server" CssClass="form-select mb-2">
                        <asp:ListItem Value="1">Monday</asp:ListItem><asp:ListItem Value="2">Tuesday</asp:ListItem><asp:ListItem Value="3">Wednesday</asp:ListItem>
                        <asp:ListItem Value="4">Thursday</asp:ListItem><asp:ListItem Value="5">Friday</asp:ListItem><asp:ListItem Value="6">Saturday</asp:ListItem><asp:ListItem Value="7">Sunday</asp:ListItem>
                    </asp:DropDownList>
                    <label class="form-label">Time (HH:mm)</label>
                    <asp:TextBox ID="txtDeliveryDateTimeTime" runat="server" CssClass="form-control" placeholder="HH:mm"></asp:TextBox>
                </div>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnSaveDeliveryMode" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSaveDeliveryMode_Click" />
            </div>
        </div></div>
    </div>

    <script type="text/javascript">
        window.__updateDeliveryModeUI = function () {
            var mode = $('#<%= ddlDeliveryMode.ClientID %>').val();
            $('#dmTimeRow').toggle(mode === 'Individual' || mode === 'ScheduledIndividual' || mode === 'DailyDigest');
            $('#dmWeeklyRow').toggle(mode === 'WeeklyDigest');
        };
        $(function () {
            if (typeof hidePageLoader === 'function') { hidePageLoader(); }
            window.__updateDeliveryModeUI();
        });
    </script>
</asp:Content>
