<%@ Page Title="Evaluations" Language="C#" AutoEventWireup="true" CodeBehind="EvalustionsDetail.aspx.cs" Inherits="ElreDor.Evalutions.EvalustionsDetail" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <h4 class="mb-3">Evaluations</h4>
    <table class="table table-bordered table-hover align-middle">
        <thead class="table-light">
            <tr><th>ID</th><th>Employee</th><th>Category</th><th>Question</th><th>Employee (Mid Year)</th><th>Evaluator (Mid Year)</th><th>Employee (Year End)</th><th>Evaluator (Year End)</th></tr>
        </thead>
        <tbody>
        <asp:Repeater ID="Repeater1" runat="server">
            <ItemTemplate>
                <tr><td><%# Eval("ID") %></td><td><%# Eval("IDEmployee") %></td><td><%# Eval("Category") %></td><td><%# Eval("Question") %></td><td><%# Eval("EmployeeRatingMidYear") %></td><td><%# Eval("EvaluatorRatingMidYear") %></td><td><%# Eval("EmployeeRatingYearEnd") %></td><td><%# Eval("EvaluatorRatingYearEnd") %></td></tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>
</div>
</asp:Content>
