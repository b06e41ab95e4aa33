<%@ Page Title="Announcements" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="Notifications.aspx.cs" Inherits="ElreDor.Notifications.Notifications" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h4 class="mb-3">Announcements</h4>
    <div class="card mb-3">
        <div class="card-body">
            <asp:HiddenField ID="hdnAnnouncementId" runat="server" />
            <div class="row g-3">
                <div class="col-md-6">
                    <label class="form-label" for="<%= txtTitle.ClientID %>">Title</label>
                    <asp:TextBox ID="txtTitle" runat="server" CssClass="form-control"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvTitle" runat="server" ControlToValidate="txtTitle" ErrorMessage="Enter a title." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Announcement" />
                </div>
                <div class="col-md-3">
                    <label class="form-label" for="<%= txtEndDate.ClientID %>">Show until (MM/dd/yyyy)</label>
                    <asp:TextBox ID="txtEndDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvEndDate" runat="server" ControlToValidate="txtEndDate" ErrorMessage="Enter an end date." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Announcement" />
                </div>
                <div class="col-md-3 d-flex align-items-end">
                    <div class="form-check"><asp:CheckBox ID="chkIsHighPriority" runat="server" Text=" High priority" /></div>
                </div>
                <div class="col-12">
                    <label class="form-label" for="<%= txtMessage.ClientID %>">Message</label>
                    <asp:TextBox ID="txtMessage" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="3"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvMessage" runat="server" ControlToValidate="txtMessage" ErrorMessage="Enter a message." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Announcement" />
                </div>
                <div class="col-12">
                    <asp:Button ID="btnSubmit" runat="server" Text="Add announcement" CssClass="btn btn-primary" OnClick="btnSubmit_Click" ValidationGroup="Announcement" />
                    <asp:Button ID="btnUpdate" runat="server" Text="Update announcement" CssClass="btn btn-success" OnClick="btnUpdate_Click" ValidationGroup="Announcement" Visible="false" />
                </div>
            </div>
        </div>
    </div>
    <div class="card">
        <div class="card-body p-0">
            <table class="table table-sm table-striped mb-0">
                <thead><tr><th>Title</th><th>Message</th><th>Ends</th><th>High priority</th><th>Created</th><th></th></tr></thead>
                <tbody>
                    <asp:Repeater ID="rptAnnouncements" runat="server" OnItemCommand="rptAnnouncements_ItemCommand">
                        <ItemTemplate>
                            <tr>
                                <td><%# HttpUtility.HtmlEncode(Eval("Title")) %></td>
                                <td><%# HttpUtility.HtmlEncode(Eval("Message")) %></td>
                                <td><%# Eval("EndDate", "{0:MM/dd/yyyy}") %></td>
                                <td><%# Convert.ToBoolean(Eval("IsHighPriority")) ? "Yes" : "No" %></td>
                                <td><%# Eval("CreatedDate", "{0:MM/dd/yyyy hh:mm tt}") %></td>
                                <td><asp:LinkButton ID="lnkEdit" runat="server" CommandName="EditAnnouncement" CommandArgument='<%# Eval("Id") %>' CausesValidation="false" CssClass="btn btn-sm btn-outline-primary">Edit</asp:LinkButton></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
</asp:Content>
