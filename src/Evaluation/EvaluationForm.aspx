<%@ Page Title="Team Evaluations" Language="C#" AutoEventWireup="true" CodeBehind="EvaluationForm.aspx.cs" Inherits="ElreDor.EvaluationForm" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<style>.badge.status{color:#212529;background:#e9ecef}.badge.stat-todo{background:#fff3cd}.badge.stat-progress{background:#cfe2ff}.badge.stat-completed{background:#d1e7dd}.badge.stat-pending{background:#f8d7da}</style>
<div class="container-fluid py-3">
    <h4 class="mb-3">Team Evaluations</h4>
    <div class="row g-2 mb-3">
        <div class="col-md-4"><asp:Label ID="lblProjectLead" runat="server" Text="Employee" CssClass="form-label" /><asp:DropDownList ID="ddlEmployee" runat="server" CssClass="form-select" /></div>
        <div class="col-md-3"><asp:Label ID="lblStart" runat="server" Text="Start date" CssClass="form-label" /><asp:TextBox ID="txtStartDate" runat="server" CssClass="form-control" TextMode="Date" /></div>
        <div class="col-md-3"><asp:Label ID="lblEnd" runat="server" Text="End date" CssClass="form-label" /><asp:TextBox ID="txtEndDate" runat="server" CssClass="form-control" TextMode="Date" /></div>
    </div>
    <div id="DivError" runat="server" class="text-danger"></div>
    <table class="table table-bordered table-hover align-middle" id="tblEvaluations">
        <thead class="table-light">
            <tr><th>#</th><th>Employee</th><th>Evaluator</th><th>Review</th><th>Employee (Mid Year)</th><th>Mid Year assessment</th><th>Employee (Year End)</th><th>Year End assessment</th><th>Action</th></tr>
        </thead>
        <tbody>
        <asp:Repeater ID="Repeater1" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Container.ItemIndex + 1 %></td>
                    <td><%# Eval("EmployeeName") %></td>
                    <td><%# Eval("EvaluatorDisplay") %></td>
                    <td><%# Eval("ReviewYear") %></td>
                    <td><%# GetMidEmployeeStatusText(Container.DataItem) %></td>
                    <td><%# IsMidAssessmentLinkEnabled(Container.DataItem) ? "<a class=\"badge " + GetMidAssessmentClass(Container.DataItem) + "\" href=\"" + GetMidEvaluationLinkUrl(Container.DataItem) + "\">" + GetMidAssessmentText(Container.DataItem) + "</a>" : "<span class=\"badge " + GetMidAssessmentClass(Container.DataItem) + "\">" + GetMidAssessmentText(Container.DataItem) + "</span>" %></td>
                    <td><%# GetYearEndEmployeeStatusText(Container.DataItem) %></td>
                    <td><%# IsYearEndAssessmentLinkEnabled(Container.DataItem) ? "<a class=\"badge " + GetYearEndAssessmentClass(Container.DataItem) + "\" href=\"" + GetYearEndEvaluationLinkUrl(Container.DataItem) + "\">" + GetYearEndAssessmentText(Container.DataItem) + "</a>" : "<span class=\"badge " + GetYearEndAssessmentClass(Container.DataItem) + "\">" + GetYearEndAssessmentText(Container.DataItem) + "</span>" %></td>
                    <td><%# IsViewRatingLinkEnabled(Container.DataItem) ? "<a class=\"btn btn-sm btn-primary\" href=\"" + GetEvaluationLinkUrl(Container.DataItem) + "\">View / Rate</a>" : "" %></td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>
</div>
</asp:Content>
