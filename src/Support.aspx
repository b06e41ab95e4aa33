<%@ Page Title="Support" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="Support.aspx.cs" Inherits="ElreDor.Support" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h4 class="mb-3">Support</h4>
    <div class="card mb-3">
        <div class="card-header">Raise a ticket</div>
        <div class="card-body">
            <div class="row g-3">
                <div class="col-md-4">
                    <label class="form-label" for="<%= ddlPortal.ClientID %>">Category</label>
                    <asp:DropDownList ID="ddlPortal" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlPortal_SelectedIndexChanged"></asp:DropDownList>
                    <asp:RequiredFieldValidator ID="rfvPortal" runat="server" ControlToValidate="ddlPortal" InitialValue="0" ErrorMessage="Choose a category." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Support" />
                </div>
                <div class="col-md-4">
                    <label class="form-label" for="<%= ddlSupportType.ClientID %>">Sub-category</label>
                    <asp:DropDownList ID="ddlSupportType" runat="server" CssClass="form-select"><asp:ListItem Text="Select" Value="0"></asp:ListItem></asp:DropDownList>
                    <asp:RequiredFieldValidator ID="rfvSupportType" runat="server" ControlToValidate="ddlSupportType" InitialValue="0" ErrorMessage="Choose a sub-category." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Support" />
                </div>
                <div class="col-md-4">
                    <label class="form-label" for="<%= fuScreenshot.ClientID %>">Screenshot (optional)</label>
                    <asp:FileUpload ID="fuScreenshot" runat="server" CssClass="form-control" />
                </div>
                <div class="col-12">
                    <label class="form-label" for="<%= txtHelp.ClientID %>">What do you need help with?</label>
                    <asp:TextBox ID="txtHelp" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="4"></asp:TextBox>
                </div>
                <div class="col-12">
                    <asp:Button ID="btnSubmit" runat="server" Text="Submit ticket" CssClass="btn btn-primary" OnClick="btnSave_Click" ValidationGroup="Support" />
                </div>
            </div>
        </div>
    </div>
    <div class="card">
        <div class="card-header">My tickets</div>
        <div class="card-body p-0">
            <table class="table table-sm table-striped mb-0">
                <thead><tr><th>#</th><th>Category</th><th>Sub-category</th><th>Description</th><th>Status</th><th>Screenshot</th><th>Updated</th></tr></thead>
                <tbody>
                    <asp:Repeater ID="rptSupportRequests" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("ID") %></td>
                                <td><%# HttpUtility.HtmlEncode(Eval("SupportCategory")) %></td>
                                <td><%# HttpUtility.HtmlEncode(Eval("SupportSubCategory")) %></td>
                                <td><%# HttpUtility.HtmlEncode(Eval("Description")) %></td>
                                <td><span class="badge bg-secondary"><%# HttpUtility.HtmlEncode(Eval("Status")) %></span></td>
                                <td><%# string.IsNullOrEmpty(Convert.ToString(Eval("FilePath"))) ? "" : "<a target='_blank' href='" + ResolveUrl(Convert.ToString(Eval("FilePath"))) + "'>View</a>" %></td>
                                <td><%# Eval("ActionTime", "{0:MM/dd/yyyy hh:mm tt}") %></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
</asp:Content>
