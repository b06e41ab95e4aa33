<%@ Page Title="Evaluation" Language="C#" AutoEventWireup="true" CodeBehind="Evalutions.aspx.cs" Inherits="ElreDor.Evalutions.Evalutions" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <h4 class="mb-3">Evaluation</h4>
    <div class="row g-3">
        <div class="col-md-4"><label class="form-label">Employee</label>
            <asp:DropDownList ID="ddlEmployeeName" runat="server" CssClass="form-select"><asp:ListItem Text="Please select" Value="" /></asp:DropDownList>
            <asp:RequiredFieldValidator ID="rfvEmployeeName" runat="server" ControlToValidate="ddlEmployeeName" ErrorMessage="Employee is required" CssClass="text-danger" Display="Dynamic" /></div>
        <div class="col-md-4"><label class="form-label">Category</label>
            <asp:DropDownList ID="ddlCategory" runat="server" CssClass="form-select"><asp:ListItem Text="Please select" Value="" /></asp:DropDownList>
            <asp:RequiredFieldValidator ID="rfvCategory" runat="server" ControlToValidate="ddlCategory" ErrorMessage="Category is required" CssClass="text-danger" Display="Dynamic" /></div>
        <div class="col-md-4"><label class="form-label">Question</label>
            <asp:DropDownList ID="ddlQuestion" runat="server" CssClass="form-select"><asp:ListItem Text="Please select" Value="" /></asp:DropDownList>
            <asp:RequiredFieldValidator ID="rfvQuestion" runat="server" ControlToValidate="ddlQuestion" ErrorMessage="Question is required" CssClass="text-danger" Display="Dynamic" /></div>
        <div class="col-md-3"><label class="form-label">Employee rating (Mid Year)</label>
            <asp:TextBox ID="txtEmployeeRatingMidYear" runat="server" CssClass="form-control" />
            <asp:RequiredFieldValidator ID="rfvEmployeeRatingMidYear" runat="server" ControlToValidate="txtEmployeeRatingMidYear" ErrorMessage="Required" CssClass="text-danger" Display="Dynamic" />
            <asp:RangeValidator ID="rvEmployeeRatingMidYear" runat="server" ControlToValidate="txtEmployeeRatingMidYear" Type="Integer" MinimumValue="1" MaximumValue="5" ErrorMessage="1 to 5" CssClass="text-danger" Display="Dynamic" /></div>
        <div class="col-md-3"><label class="form-label">Evaluator rating (Mid Year)</label>
            <asp:TextBox ID="txtEvaluatorRatingMidYear" runat="server" CssClass="form-control" />
            <asp:RequiredFieldValidator ID="rfvEvaluatorRatingMidYear" runat="server" ControlToValidate="txtEvaluatorRatingMidYear" ErrorMessage="Required" CssClass="text-danger" Display="Dynamic" />
            <asp:RangeValidator ID="rvEvaluatorRatingMidYear" runat="server" ControlToValidate="txtEvaluatorRatingMidYear" Type="Integer" MinimumValue="1" MaximumValue="5" ErrorMessage="1 to 5" CssClass="text-danger" Display="Dynamic" /></div>
        <div class="col-md-3"><label class="form-label">Employee rating (Year End)</label>
            <asp:TextBox ID="txtEmployeeRatingYearEnd" runat="server" CssClass="form-control" />
            <asp:RequiredFieldValidator ID="rfvEmployeeRatingYearEnd" runat="server" ControlToValidate="txtEmployeeRatingYearEnd" ErrorMessage="Required" CssClass="text-danger" Display="Dynamic" />
            <asp:RangeValidator ID="rvEmployeeRatingYearEnd" runat="server" ControlToValidate="txtEmployeeRatingYearEnd" Type="Integer" MinimumValue="1" MaximumValue="5" ErrorMessage="1 to 5" CssClass="text-danger" Display="Dynamic" /></div>
        <div class="col-md-3"><label class="form-label">Evaluator rating (Year End)</label>
            <asp:TextBox ID="txtEvaluatorRatingYearEnd" runat="server" CssClass="form-control" />
            <asp:RequiredFieldValidator ID="rfvEvaluatorRatingYearEnd" runat="server" ControlToValidate="txtEvaluatorRatingYearEnd" ErrorMessage="Required" CssClass="text-danger" Display="Dynamic" />
            <asp:RangeValidator ID="rvEvaluatorRatingYearEnd" runat="server" ControlToValidate="txtEvaluatorRatingYearEnd" Type="Integer" MinimumValue="1" MaximumValue="5" ErrorMessage="1 to 5" CssClass="text-danger" Display="Dynamic" /></div>
    </div>
    <div class="mt-3"><asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" /></div>
</div>
</asp:Content>
