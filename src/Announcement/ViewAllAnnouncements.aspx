<%@ Page Title="All announcements" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="ViewAllAnnouncements.aspx.cs" Inherits="ElreDor.Announcement.ViewAllAnnouncements" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h4 class="mb-3">All announcements</h4>
    <asp:UpdatePanel ID="upAnnouncements" runat="server">
        <ContentTemplate>
            <asp:Label ID="lblNotfication" runat="server" CssClass="text-muted" Text="No announcements." Visible="false"></asp:Label>
            <div class="list-group mb-3">
                <asp:Repeater ID="rptAllAnnouncements" runat="server">
                    <ItemTemplate>
                        <div class="list-group-item">
                            <div class="d-flex justify-content-between">
                                <h6 class="mb-1"><%# Convert.ToBoolean(Eval("IsHighPriority")) ? "<span class='badge bg-danger me-1'>High priority</span>" : "" %><%# HttpUtility.HtmlEncode(Eval("Title")) %></h6>
                                <small class="text-muted"><%# Eval("CreatedDate", "{0:MMMM dd, yyyy hh:mm tt}") %></small>
                            </div>
                            <p class="mb-1"><%# HttpUtility.HtmlEncode(Eval("Message")) %></p>
                            <small class="text-muted">Until <%# Eval("EndDate", "{0:MM/dd/yyyy}") %></small>
                        </div>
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
