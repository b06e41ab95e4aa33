<%@ Page Title="Projects" Language="C#" AutoEventWireup="true" CodeBehind="../Projects.aspx.cs" Inherits="ElreDor.Projects" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Projects</h4>
            <a href="CreateProject.aspx" class="btn btn-primary btn-sm"><i class="fa fa-plus"></i> Create Project</a>
        </div>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <div class="table-responsive">
            <table id="projectsTable" class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr>
                        <th>#</th><th>Project</th><th>Client</th><th>Entity</th><th>Location</th>
                        <th>Lead</th><th>Lead Deadline</th><th>Co-Lead</th><th>Co-Lead Deadline</th>
                        <th>Services</th><th>Federal Return</th><th>Due Date</th><th></th>
                    </tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound">
                        <ItemTemplate>
                            <tr>
                                <td><%# Eval("Project_id") %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectName"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Entity"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Location"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectLead"))) %></td>
                                <td><%# Eval("LeadDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectCoLead"))) %></td>
                                <td><%# Eval("CoLeadDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Services"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("FederalTaxReturn"))) %></td>
                                <td><%# Eval("DueDate", "{0:MM/dd/yyyy}") %></td>
                                <td><a href='CreateProject.aspx?projectid=<%# Eval("Project_id") %>' class="btn btn-sm btn-outline-primary" title="Edit"><i class="fa fa-pencil"></i></a></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
    <link rel="stylesheet" href="/lib/datatables.net-bs5/css/dataTables.bootstrap5.min.css" />
    <script src="/lib/datatables.net/js/dataTables.min.js"></script>
    <script src="/lib/datatables.net-bs5/js/dataTables.bootstrap5.min.js"></script>
    <script>
        $(function () { if ($('#projectsTable tbody tr').length) { $('#projectsTable').DataTable({ order: [[0, 'desc']], pageLength: 25 }); } hidePageLoader(); });
    </script>
</asp:Content>
