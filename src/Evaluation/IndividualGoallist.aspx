<%@ Page Title="My Goals" Language="C#" AutoEventWireup="true" CodeBehind="IndividualGoallist.aspx.cs" Inherits="ElreDor.IndividualGoallist" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <div class="d-flex justify-content-between align-items-center mb-3">
        <h4 class="mb-0">My goal sets</h4>
        <a class="btn btn-primary" href="AddUpdateEmployeeGoals.aspx?New=1">Add goal set</a>
    </div>
    <div id="DivError" runat="server" class="text-danger"></div>
    <table class="table table-bordered table-hover align-middle">
        <thead class="table-light">
            <tr><th>#</th><th>Year</th><th>Goal set</th><th>Goals</th><th>Status</th><th>Evaluators</th><th>Action</th></tr>
        </thead>
        <tbody>
        <asp:Repeater ID="Repeater1" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Eval("SN") %></td>
                    <td><%# Eval("GoalYear") %></td>
                    <td><%# Eval("GoalNo") %></td>
                    <td><%# Eval("GoalNumbers") %></td>
                    <td><%# Eval("ApprovalStatus") %></td>
                    <td><%# Eval("Evaluator") %></td>
                    <td><a class="btn btn-sm btn-primary" href="AddUpdateEmployeeGoals.aspx?GoalYear=<%# Eval("GoalYear") %>&GoalNo=<%# Eval("GoalNo") %>&Status=<%# HttpUtility.UrlEncode(Convert.ToString(Eval("ApprovalStatus"))) %><%# Convert.ToString(Eval("ApprovalStatus")) == "Rejected" ? "&ManagerId=" + Eval("ManagerId") : "" %>">Open</a></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>
</div>
</asp:Content>
