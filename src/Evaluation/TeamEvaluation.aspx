<%@ Page Title="Team Evaluation" Language="C#" AutoEventWireup="true" CodeBehind="TeamEvaluation.aspx.cs" Inherits="ElreDor.TeamEvaluation" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <h4 class="mb-3">Team Evaluation</h4>
    <div class="row g-2 mb-3">
        <div class="col-md-4"><asp:Label ID="lblProjectLead" runat="server" Text="Employee" CssClass="form-label" /><asp:DropDownList ID="ddlEmployee" runat="server" CssClass="form-select" /></div>
        <div class="col-md-3"><asp:Label ID="lblStart" runat="server" Text="Start date" CssClass="form-label" /><asp:TextBox ID="txtStartDate" runat="server" CssClass="form-control" TextMode="Date" /></div>
        <div class="col-md-3"><asp:Label ID="lblEnd" runat="server" Text="End date" CssClass="form-label" /><asp:TextBox ID="txtEndDate" runat="server" CssClass="form-control" TextMode="Date" /></div>
    </div>
    <div id="DivError" runat="server" class="text-danger"></div>
    <table class="table table-bordered table-hover align-middle">
        <thead class="table-light">
            <tr><th>#</th><th>Employee</th><th>Position</th><th>Review period</th><th>Date of review</th><th>Status</th><th>Evaluators</th><th>Action</th></tr>
        </thead>
        <tbody>
        <asp:Repeater ID="Repeater1" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Container.ItemIndex + 1 %></td>
                    <td><%# Eval("EmployeeName") %></td>
                    <td><%# Eval("Position") %></td>
                    <td><%# Eval("ReviewPeriod") %> (<%# Eval("ReviewYear") %>)</td>
                    <td><%# Eval("DateOfReview", "{0:MM/dd/yyyy}") %></td>
                    <td><%# Eval("WorkflowState") %></td>
                    <td><%# Eval("Evaluators") %></td>
                    <td><a class="btn btn-sm btn-outline-primary" href="Evaluation.aspx?EvaluationID=<%# Eval("EvaluationID") %>&IsHrView=1">View</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>
</div>
</asp:Content>
