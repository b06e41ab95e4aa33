<%@ Page Title="Expense Claim" Language="C#" AutoEventWireup="true" CodeBehind="ExpenseClaim.aspx.cs" Inherits="ElreDor.Timesheet.ExpenseClaim" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>
<%@ Register TagPrefix="stub" Namespace="ElreDor.Stubs" Assembly="ElreDor" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <style>
        select.aspNetDisabled { pointer-events: none; background-color: #e9ecef; }
    </style>
    <div class="container-fluid py-3" style="max-width: 900px;">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0"><asp:Label ID="lblFormType" runat="server" Text="Expense Claim"></asp:Label></h4>
            <a href="/Timesheet/ExpenseClaimDetail.aspx" class="btn btn-outline-secondary btn-sm">Back to claims</a>
        </div>
        <div id="DivError" runat="server" class="alert alert-danger" visible="false"></div>

        <div class="card"><div class="card-body">
            <div class="row g-3">
                <div class="col-md-6">
                    <label class="form-label" for="ddlEmployee">Employee</label>
                    <asp:DropDownList ID="ddlEmployee" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlEmployee_SelectedIndexChanged"></asp:DropDownList>
                </div>
                <div class="col-md-6 d-flex align-items-end">
                    <asp:CheckBox ID="chkIsExpenseByOffice" runat="server" Text="&nbsp;Paid with corporate card" />
                </div>
                <div class="col-md-6">
                    <asp:Label ID="lblProject" runat="server" AssociatedControlID="ddlProject" CssClass="form-label" Text="Project"></asp:Label>
                    <asp:DropDownList ID="ddlProject" runat="server" CssClass="form-select"></asp:DropDownList>
                    <asp:RequiredFieldValidator ID="rfvProject" runat="server" ControlToValidate="ddlProject" InitialValue="0" ErrorMessage="Please select a project." CssClass="text-danger small" Display="Dynamic" ValidationGroup="claim"></asp:RequiredFieldValidator>
                </div>
                <div class="col-md-6">
                    <asp:Label ID="Label1" runat="server" AssociatedControlID="ddlExpenseType" CssClass="form-label" Text="Expense type"></asp:Label>
                    <asp:DropDownList ID="ddlExpenseType" runat="server" CssClass="form-select">
                        <asp:ListItem Value="0" Text="Select"></asp:ListItem>
                        <asp:ListItem Value="1" Text="Meals"></asp:ListItem>
                        <asp:ListItem Value="2" Text="Travel"></asp:ListItem>
                        <asp:ListItem Value="3" Text="Mileage"></asp:ListItem>
                        <asp:ListItem Value="4" Text="Lodging"></asp:ListItem>
                        <asp:ListItem Value="5" Text="Office Supplies"></asp:ListItem>
                        <asp:ListItem Value="6" Text="Software"></asp:ListItem>
                        <asp:ListItem Value="7" Text="Training"></asp:ListItem>
                        <asp:ListItem Value="32" Text="Local Conveyance"></asp:ListItem>
                        <asp:ListItem Value="99" Text="Other"></asp:ListItem>
                    </asp:DropDownList>
                    <asp:RequiredFieldValidator ID="rfvExpenseType" runat="server" ControlToValidate="ddlExpenseType" InitialValue="0" ErrorMessage="Please select an expense type." CssClass="text-danger small" Display="Dynamic" ValidationGroup="claim"></asp:RequiredFieldValidator>
                </div>
                <div class="col-md-6" id="mileDiv" runat="server">
                    <asp:Label ID="lblMile" runat="server" AssociatedControlID="txtMile" CssClass="form-label" Text="Miles"></asp:Label>
                    <stub:Html5TextBox ID="txtMile" runat="server" CssClass="form-control" TextMode="Number" step="0.01" min="0"></stub:Html5TextBox>
                </div>
                <div class="col-md-6">
                    <asp:Label ID="lblDate" runat="server" AssociatedControlID="TxtDate" CssClass="form-label" Text="Date"></asp:Label>
                    <stub:Html5TextBox ID="TxtDate" runat="server" CssClass="form-control" TextMode="Date"></stub:Html5TextBox>
                    <asp:RequiredFieldValidator ID="rfvDate" runat="server" ControlToValidate="TxtDate" ErrorMessage="Please enter the date." CssClass="text-danger small" Display="Dynamic" ValidationGroup="claim"></asp:RequiredFieldValidator>
                </div>
                <div class="col-md-6">
                    <asp:Label ID="lblTotalExpenseAmount" runat="server" AssociatedControlID="txtTotalExpenseAmount" CssClass="form-label" Text="Total amount"></asp:Label>
                    <div class="input-group">
                        <asp:DropDownList ID="ddlCurrency" runat="server" CssClass="form-select" style="max-width: 110px;">
                            <asp:ListItem Value="USD" Text="USD"></asp:ListItem>
                            <asp:ListItem Value="PKR" Text="PKR"></asp:ListItem>
                            <asp:ListItem Value="EUR" Text="EUR"></asp:ListItem>
                            <asp:ListItem Value="GBP" Text="GBP"></asp:ListItem>
                            <asp:ListItem Value="CAD" Text="CAD"></asp:ListItem>
                        </asp:DropDownList>
                        <asp:TextBox ID="txtTotalExpenseAmount" runat="server" CssClass="form-control"></asp:TextBox>
                    </div>
                    <asp:RequiredFieldValidator ID="rfvExpenseAmount" runat="server" ControlToValidate="txtTotalExpenseAmount" ErrorMessage="Please enter the amount." CssClass="text-danger small" Display="Dynamic" ValidationGroup="claim"></asp:RequiredFieldValidator>
                    <asp:RangeValidator ID="rvExpenseAmount" runat="server" ControlToValidate="txtTotalExpenseAmount" Type="Double" MinimumValue="0.01" MaximumValue="100000000" ErrorMessage="Please enter an amount greater than zero." CssClass="text-danger small" Display="Dynamic" ValidationGroup="claim"></asp:RangeValidator>
                </div>
                <div class="col-md-12">
                    <asp:Label ID="lblExpenseRecipt" runat="server" AssociatedControlID="fileUpload" CssClass="form-label" Text="Receipts (PDF)"></asp:Label>
                    <asp:UpdatePanel ID="UpdatePanel1" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <stub:MultiFileUpload ID="fileUpload" runat="server" AllowMultiple="true" CssClass="form-control" accept=".pdf,application/pdf" />
                            <asp:RequiredFieldValidator ID="cvFileUpload" runat="server" ControlToValidate="fileUpload" ErrorMessage="Please upload at least one receipt." CssClass="text-danger small" Display="Dynamic" ValidationGroup="claim"></asp:RequiredFieldValidator>
                            <asp:Button ID="btnHiddenUpload" runat="server" CssClass="d-none" CausesValidation="false" />
                            <asp:ListView ID="lvUploadedFiles" runat="server">
                                <LayoutTemplate><ul class="list-unstyled small mt-2 mb-0"><asp:PlaceHolder ID="itemPlaceholder" runat="server"></asp:PlaceHolder></ul></LayoutTemplate>
                                <ItemTemplate>
                                    <li><%# Eval("FileName") %> (<%# Eval("FileSize") %> KB)
                                        <asp:LinkButton ID="lnkRemoveFile" runat="server" OnClick="RemoveFile_Click" CommandArgument='<%# Container.DataItemIndex %>' CausesValidation="false" CssClass="text-danger ms-2">Remove</asp:LinkButton></li>
                                </ItemTemplate>
                            </asp:ListView>
                        </ContentTemplate>
                        <Triggers>
                            <asp:PostBackTrigger ControlID="btnHiddenUpload" />
                        </Triggers>
                    </asp:UpdatePanel>
                    <asp:HiddenField ID="HiddenFieldFileCount" runat="server" Value="0" />
                    <asp:GridView ID="GridViewExpenseFiles" runat="server" AutoGenerateColumns="false" DataKeyNames="Id" CssClass="table table-sm mt-2" GridLines="None" ShowHeader="true"
                        OnRowCommand="GridViewExpenseFiles_RowCommand" OnRowDataBound="GridViewExpenseFiles_RowDataBound">
                        <Columns>
                            <asp:TemplateField HeaderText="Uploaded receipts"><ItemTemplate></ItemTemplate></asp:TemplateField>
                            <asp:ButtonField CommandName="DeleteFile" Text="Delete" ButtonType="Link" ControlStyle-CssClass="text-danger" CausesValidation="false" />
                        </Columns>
                    </asp:GridView>
                </div>
                <div class="col-md-12">
                    <label class="form-label" for="TxtRemarks">Remarks</label>
                    <asp:TextBox ID="TxtRemarks" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="3"></asp:TextBox>
                </div>
            </div>
            <div class="mt-3 d-flex gap-2">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" ValidationGroup="claim" />
                <asp:Button ID="btnUpdate" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnUpdate_Click" ValidationGroup="claim" />
                <a href="/Timesheet/ExpenseClaimDetail.aspx" class="btn btn-outline-secondary">Cancel</a>
            </div>
        </div></div>
    </div>
</asp:Content>
