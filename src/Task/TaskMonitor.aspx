<%@ Page Title="Task Monitor" Language="C#" AutoEventWireup="true" CodeBehind="TaskMonitor.aspx.cs" Inherits="ElreDor.Task.TaskMonitor" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link rel="stylesheet" href="/lib/datatables.net-bs5/css/dataTables.bootstrap5.min.css" />
    <script src="/lib/datatables.net/js/dataTables.min.js"></script>
    <script src="/lib/datatables.net-bs5/js/dataTables.bootstrap5.min.js"></script>
    <div class="container-fluid py-3">
        <h4 class="mb-3">All Tasks</h4>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <div class="table-responsive">
            <table id="tasksTable" class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light"><tr><th>Task</th><th>Project</th><th>Client</th><th>Entity</th><th>Service</th><th>Tier</th><th>Assigned To</th><th>Deadline</th><th>Status</th><th>External</th><th></th></tr></thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><a href='AddTaskNote.aspx?TaskID=<%# Eval("ID") %>'><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskDescription"))) %></a></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectName"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Entity"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TierLevel"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("AssignUser"))) %></td>
                                <td data-order='<%# Eval("Deadline", "{0:yyyy-MM-dd}") %>'><%# Eval("Deadline", "{0:MM/dd/yyyy}") %></td>
                                <td><span class="badge bg-secondary"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("InternalStatus"))) %></span></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ExternalStatus"))) %></td>
                                <td><a href='TaskFeedback.aspx?TaskID=<%# Eval("ID") %>&Success=1' class="btn btn-sm btn-outline-secondary" title="Feedback"><i class="fa fa-star"></i></a></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
    <script>$(function () { if ($('#tasksTable tbody tr').length) $('#tasksTable').DataTable({ order: [[7, 'asc']], pageLength: 25 }); });</script>
</asp:Content>
