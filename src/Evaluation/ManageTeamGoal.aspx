<%@ Page Title="Manage Team Goals" Language="C#" AutoEventWireup="true" CodeBehind="ManageTeamGoal.aspx.cs" Inherits="ElreDor.Evaluation.ManageTeamGoal" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <h4 class="mb-3">All teams' goal sets</h4>
    <div id="DivError" runat="server" class="text-danger"></div>
    <table class="table table-bordered table-hover align-middle">
        <thead class="table-light">
            <tr><th>#</th><th>Employee</th><th>Job title</th><th>Year</th><th>Goal set</th><th>Goals</th><th>Evaluator</th><th>Status</th><th>Action</th></tr>
        </thead>
        <tbody>
        <asp:Repeater ID="Repeater1" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("SN") %></td>
                    <td><%# Eval("user_name") %></td>
                    <td><%# Eval("JobTitle") %></td>
                    <td><%# Eval("GoalYear") %></td>
                    <td><%# Eval("GoalNo") %></td>
                    <td><%# Eval("GoalNumbers") %></td>
                    <td><%# Eval("Evaluator") %></td>
                    <td><%# Eval("ApprovalStatus") %></td>
                    <td><a class="btn btn-sm btn-primary" href="EmployeeGoalsApproval.aspx?UserId=<%# Eval("user_id") %>&GoalYear=<%# Eval("GoalYear") %>&GoalNo=<%# Eval("GoalNo") %>&ManagerId=<%# Eval("ManagerId") %>&UserName=<%# HttpUtility.UrlEncode(Convert.ToString(Eval("user_name"))) %>&From=Manage">Open</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>
</div>
</asp:Content>
