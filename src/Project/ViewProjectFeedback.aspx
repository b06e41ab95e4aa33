<%@ Page Title="Project Feedback" Language="C#" AutoEventWireup="true" CodeBehind="../ViewProjectFeedback.aspx.cs" Inherits="ElreDor.ViewProjectFeedback" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Feedback: <asp:Label ID="lblTaskDes" runat="server" /></h4>
            <a href="UserProjects.aspx" class="btn btn-outline-secondary btn-sm">Back</a>
        </div>
        <div class="card mb-3"><div class="card-body row g-2 small">
            <div class="col-md-4"><span class="fw-semibold">Client: </span><asp:Label ID="lblClient" runat="server" /></div>
            <div class="col-md-4"><span class="fw-semibold">Entity: </span><asp:Label ID="lblEntity" runat="server" /></div>
            <div class="col-md-4"><span class="fw-semibold">Deadline: </span><asp:Label ID="lblDeadline" runat="server" /></div>
        </div></div>
        <div class="table-responsive">
            <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="true" CssClass="table table-striped table-bordered table-sm" EmptyDataText="No feedback yet." />
        </div>
    </div>
</asp:Content>
