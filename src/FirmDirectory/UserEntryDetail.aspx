<%@ Page Title="Employee Contacts" Language="C#" AutoEventWireup="true" CodeBehind="UserEntryDetail.aspx.cs" Inherits="ElreDor.FirmDirectory.UserEntryDetail" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Employee Contacts</h4>
            <a href="UserEntry.aspx" class="btn btn-primary btn-sm"><i class="fa fa-plus"></i> Add Contact</a>
        </div>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr><th>Name</th><th>Title</th><th>Zoom number</th><th>Location</th><th>Email</th><th>Start date</th><th></th></tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Name"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Title"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("ZoomNumber"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Location"))) %></td>
                                <td><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("Email_Id"))) %></td>
                                <td><%# Eval("StartDate", "{0:MM/dd/yyyy}") %></td>
                                <td><a href='UserEntry.aspx?User_Id=<%# Eval("ID") %>' class="btn btn-sm btn-outline-primary" title="Edit"><i class="fa fa-pencil"></i></a></td>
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
