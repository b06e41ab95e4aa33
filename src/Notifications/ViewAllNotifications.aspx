<%@ Page Title="Notifications" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="ViewAllNotifications.aspx.cs" Inherits="ElreDor.Notifications.ViewAllNotifications" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h4 class="mb-3">Notifications</h4>
    <asp:UpdatePanel ID="upNotifications" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblNotfication" runat="server" CssClass="text-muted" Text="No notifications." Visible="false"></asp:Label>
            <div class="list-group mb-3">
                <asp:Repeater ID="rptAllAnnouncements" runat="server">
                    <ItemTemplate>
                        <a class="list-group-item list-group-item-action" href="<%# GetNotificationLink(Eval("NotificationType")) %>">
                            <div class="d-flex justify-content-between">
                                <span><%# HttpUtility.HtmlEncode(Eval("Notification")) %></span>
                                <small class="text-muted"><%# GetFormattedDate(Eval("CreatedAt")) %> <%# GetFormattedTime(Eval("CreatedAt")) %></small>
                            </div>
                        </a>
                    </ItemTemplate>
                </asp:Repeater>
            </div>
            <div id="pagerWrapper" runat="server" class="d-flex align-items-center gap-3">
                <asp:LinkButton ID="btnPrev" runat="server" CssClass="btn btn-sm btn-outline-secondary" OnClick="btnPrev_Click">Previous</asp:LinkButton>
                <asp:Label ID="lblPageInfo" runat="server"></asp:Label>
                <asp:LinkButton ID="btnNext" runat="server" CssClass="btn btn-sm btn-outline-secondary" OnClick="btnNext_Click">Next</asp:LinkButton>
            </div>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
