<%@ Page Title="Goals to Review" Language="C#" AutoEventWireup="true" CodeBehind="EmployeeEvaluationDetail.aspx.cs" Inherits="ElreDor.EmployeeEvaluationDetail" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <h4 class="mb-3">Goal sets submitted to me</h4>
    <div id="DivError" runat="server" class="text-danger"></div>
    <table class="table table-bordered table-hover align-middle">
        <thead class="table-light">
            <tr><th>#</th><th>Employee</th><th>Job title</th><th>Year</th><th>Goal set</th><th>Goals</th><th>Evaluator</th><th>My status</th><th>Action</th></tr>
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
                    <td><%# Eval("MyApprovalStatus") %></td>
                    <td><a class="btn btn-sm btn-primary" href="EmployeeGoalsApproval.aspx?UserId=<%# Eval("user_id") %>&GoalYear=<%# Eval("GoalYear") %>&GoalNo=<%# Eval("GoalNo") %>&ManagerId=<%# Eval("ManagerId") %>&UserName=<%# HttpUtility.UrlEncode(Convert.ToString(Eval("user_name"))) %>&From=Detail">Review</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>
</div>
</asp:Content>
