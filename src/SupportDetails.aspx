<%@ Page Title="Support tickets" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="SupportDetails.aspx.cs" Inherits="ElreDor.SupportDetails" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h4 class="mb-3">Support tickets</h4>
    <asp:HiddenField ID="hfActiveTab" runat="server" />
    <ul class="nav nav-tabs mb-3" id="supportTabs">
        <li class="nav-item"><a id="tabRequests" runat="server" class="active show" href="#Requests" data-tab="#Requests">Requested</a></li>
        <li class="nav-item"><a id="tabUnderreview" runat="server" href="#Underreview" data-tab="#Underreview">In progress</a></li>
        <li class="nav-item"><a id="tabResolved" runat="server" href="#Resolved" data-tab="#Resolved">Resolved</a></li>
    </ul>
    <!-- One pane per tab: the code binds only the active tab's repeater, the others keep their earlier rows. -->
    <div class="tab-content">
    <div class="tab-pane" id="Requests">
    <table class="table table-sm table-striped">
        <thead><tr><th>#</th><th>Employee</th><th>Category</th><th>Sub-category</th><th>Description</th><th>Status</th><th>Screenshot</th><th>Updated</th><th></th></tr></thead>
        <tbody>
            <asp:Repeater ID="rptSupportRequests" runat="server" OnItemCommand="rptSupportRequests_ItemCommand">
                <ItemTemplate>
                    <tr>
                        <td><%# Eval("ID") %></td><td><%# HttpUtility.HtmlEncode(Eval("EmployeeName")) %></td><td><%# HttpUtility.HtmlEncode(Eval("SupportCategory")) %></td><td><%# HttpUtility.HtmlEncode(Eval("SupportSubCategory")) %></td>
                        <td><%# HttpUtility.HtmlEncode(Eval("Description")) %></td><td><span class='badge bg-warning text-dark'><%# HttpUtility.HtmlEncode(Eval("Status")) %></span></td>
                        <td><%# string.IsNullOrEmpty(Convert.ToString(Eval("FilePath"))) ? "" : "<a target='_blank' href='" + ResolveUrl(Convert.ToString(Eval("FilePath"))) + "'>View</a>" %></td>
                        <td><%# Eval("ActionTime", "{0:MM/dd/yyyy hh:mm tt}") %></td>
                        <td><asp:LinkButton ID="lbReview" runat="server" CommandName="Review" CommandArgument='<%# Eval("ID") %>' CssClass="btn btn-sm btn-outline-primary" OnClick="lb_Review_Click">Review</asp:LinkButton></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </tbody>
    </table>
    </div>
    <div class="tab-pane" id="Underreview">
    <table class="table table-sm table-striped">
        <thead><tr><th>#</th><th>Employee</th><th>Category</th><th>Sub-category</th><th>Description</th><th>Status</th><th>Screenshot</th><th>Updated</th><th></th></tr></thead>
        <tbody>
            <asp:Repeater ID="rptUnderreview" runat="server" OnItemCommand="rptUnderreview_ItemCommand">
                <ItemTemplate>
                    <tr>
                        <td><%# Eval("ID") %></td><td><%# HttpUtility.HtmlEncode(Eval("EmployeeName")) %></td><td><%# HttpUtility.HtmlEncode(Eval("SupportCategory")) %></td><td><%# HttpUtility.HtmlEncode(Eval("SupportSubCategory")) %></td>
                        <td><%# HttpUtility.HtmlEncode(Eval("Description")) %></td><td><span class='badge <%# Eval("CssClass") %>'><%# HttpUtility.HtmlEncode(Eval("Status")) %></span></td>
                        <td><%# string.IsNullOrEmpty(Convert.ToString(Eval("FilePath"))) ? "" : "<a target='_blank' href='" + ResolveUrl(Convert.ToString(Eval("FilePath"))) + "'>View</a>" %></td>
                        <td><%# Eval("ActionTime", "{0:MM/dd/yyyy hh:mm tt}") %></td>
                        <td><asp:LinkButton ID="lbResolved" runat="server" CommandName="Resolved" CommandArgument='<%# Eval("ID") %>' CssClass="btn btn-sm btn-outline-success">Resolve</asp:LinkButton></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </tbody>
    </table>
    </div>
    <div class="tab-pane" id="Resolved">
    <table class="table table-sm table-striped">
        <thead><tr><th>#</th><th>Employee</th><th>Category</th><th>Sub-category</th><th>Description</th><th>Status</th><th>Screenshot</th><th>Updated</th><th></th></tr></thead>
        <tbody>
            <asp:Repeater ID="rptResolved" runat="server">
                <ItemTemplate>
                    <tr>
                        <td><%# Eval("ID") %></td><td><%# HttpUtility.HtmlEncode(Eval("EmployeeName")) %></td><td><%# HttpUtility.HtmlEncode(Eval("SupportCategory")) %></td><td><%# HttpUtility.HtmlEncode(Eval("SupportSubCategory")) %></td>
                        <td><%# HttpUtility.HtmlEncode(Eval("Description")) %></td><td><span class='badge <%# Eval("CssClass") %>'><%# HttpUtility.HtmlEncode(Eval("Status")) %></span></td>
                        <td><%# string.IsNullOrEmpty(Convert.ToString(Eval("FilePath"))) ? "" : "<a target='_blank' href='" + ResolveUrl(Convert.ToString(Eval("FilePath"))) + "'>View</a>" %></td>
                        <td><%# Eval("ActionTime", "{0:MM/dd/yyyy hh:mm tt}") %></td><td></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
        </tbody>
    </table>
    </div>
    </div>
    <style>.badge.stat-warning { background: #ffc107; color: #212529; } .badge.stat-info { background: #0dcaf0; color: #212529; } .badge.stat-success { background: #198754; } .badge.stat-default { background: #6c757d; }</style>
    <style>#supportTabs a { display: block; padding: .5rem 1rem; text-decoration: none; } #supportTabs a.active { border: 1px solid #dee2e6; border-bottom-color: #fff; border-radius: .25rem .25rem 0 0; }</style>
    <script>
        $($('#<%= hfActiveTab.ClientID %>').val() || '#Requests').addClass('active show');
        $('#supportTabs a[data-tab]').on('click', function (e) {
            e.preventDefault();
            $('#<%= hfActiveTab.ClientID %>').val($(this).attr('data-tab'));
            __doPostBack('TabClick', '');
        });
    </script>
</asp:Content>
