<%@ Page Title="Subtask" Language="C#" AutoEventWireup="true" CodeBehind="../AddSubTaskNote.aspx.cs" Inherits="ElreDor.AddSubTaskNote" MasterPageFile="~/SiteMaster.Master" ValidateRequest="false" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="mb-2">Task: <asp:Button ID="btnTaskNote" runat="server" CssClass="btn btn-link p-0 align-baseline" OnClick="btnTaskNote_Click" CausesValidation="false" /></div>
        <h4 class="mb-3"><asp:Label ID="lblTaskDes" runat="server" /></h4>
        <div class="card mb-3"><div class="card-body row g-2 small">
            <div class="col-md-3"><span class="fw-semibold">Project: </span><asp:Label ID="lblPrjectName" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Owner: </span><asp:Label ID="lblProjectOwner" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Lead: </span><asp:Label ID="lblProjectLead" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Location: </span><asp:Label ID="lblLocation" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Client: </span><asp:Label ID="lblClient" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Entity: </span><asp:Label ID="lblEntity" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Service: </span><asp:Label ID="Label1" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Deadline: </span><asp:Label ID="lblDeadline" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Assigned to: </span><asp:Label ID="lblAssignTo" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">External deadline: </span><asp:Label ID="lblExternalDeadline" runat="server" /></div>
            <div class="col-md-3"><span class="fw-semibold">Internal deadline: </span><asp:Label ID="lblInternalDeadline" runat="server" /></div>
        </div></div>
        <div class="row g-3">
            <div class="col-lg-6"><div class="card"><div class="card-header">Status</div><div class="card-body">
                <div class="mb-2"><label class="form-label">Status</label><asp:DropDownList ID="ddlInternalstatus" runat="server" CssClass="form-select" /></div>
                <div class="mb-2"><label class="form-label">Note</label><textarea id="txtInternalNote" runat="server" class="form-control" rows="3"></textarea></div>
                <asp:Button ID="btnSaveAction" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnSaveAction_Click" />
            </div></div></div>
            <div class="col-lg-6"><div class="card"><div class="card-header">Comments</div><div class="card-body">
                <asp:TextBox ID="editor" runat="server" TextMode="MultiLine" Rows="3" CssClass="form-control mb-2" placeholder="Write a comment" />
                <asp:Button ID="submitBtn" runat="server" Text="Add Comment" CssClass="btn btn-primary btn-sm mb-3" OnClick="SubmitBtn_Click" />
                <asp:Repeater ID="rptComments" runat="server">
                    <ItemTemplate>
                        <div class="border rounded p-2 mb-2">
                            <div class="small text-muted"><strong><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("CreatedByName"))) %></strong> &middot; <%# Eval("CreatedDate", "{0:MM/dd/yyyy HH:mm}") %></div>
                            <div style="white-space:pre-wrap"><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("TaskComment"))) %></div>
                        </div>
                    </ItemTemplate>
                </asp:Repeater>
            </div></div></div>
        </div>
    </div>
</asp:Content>
