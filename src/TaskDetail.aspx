<%@ Page Title="Task Detail" Language="C#" AutoEventWireup="true" CodeBehind="TaskDetail.aspx.cs" Inherits="ElreDor.TaskDetail" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Tasks by Project</h4>
        <div class="row g-2 align-items-end mb-3">
            <div class="col-md-4"><label class="form-label">Project</label><asp:DropDownList ID="ddProjectName" runat="server" CssClass="form-select" /></div>
            <div class="col-md-4"><label class="form-label">Client</label><asp:DropDownList ID="ddlClient" runat="server" CssClass="form-select" /></div>
            <div class="col-md-4 d-flex gap-2">
                <asp:LinkButton ID="btn_submit" runat="server" CssClass="btn btn-primary" OnClick="btn_submit_Click">Search</asp:LinkButton>
                <asp:LinkButton ID="btn_reset" runat="server" CssClass="btn btn-outline-secondary" OnClick="btn_reset_Click">Reset</asp:LinkButton>
            </div>
        </div>
        <div class="table-responsive">
            <table id="taskDetailTable" class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light"><tr><th>Task</th><th>Project</th><th>Client</th><th>Entity</th><th>Service</th><th>Lead</th><th>Assigned To</th><th>Deadline</th><th>Status</th></tr></thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><a href='Task/AddTaskNote.aspx?TaskID=<%# Eval("ID") %>'><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskDescription"))) %></a></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectName"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Entity"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("Service"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("ProjectLead"))) %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("AssignUser"))) %></td>
                                <td><%# Eval("Deadline", "{0:MM/dd/yyyy}") %></td>
                                <td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("InternalStatus"))) %></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
</asp:Content>
