<%@ Page Title="State Tax Form" Language="C#" AutoEventWireup="true" CodeBehind="TaxForm.aspx.cs" Inherits="ElreDor.TaxForm" MasterPageFile="~/SiteMaster.Master" %>
<%@ Register TagPrefix="stub" Namespace="ElreDor.Stubs" Assembly="ElreDor" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">State Tax Form</h4>
            <a href="GlobalTaxForms.aspx" class="btn btn-outline-secondary btn-sm">Back to list</a>
        </div>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" CssClass="alert alert-danger" ValidationGroup="View2Group" />
        <div class="row g-3">
            <div class="col-md-4">
                <asp:Label ID="lblStateName" runat="server" AssociatedControlID="ddlStateHQ" CssClass="form-label">State</asp:Label>
                <asp:DropDownList ID="ddlStateHQ" runat="server" CssClass="form-select"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="rfvStateHQ" runat="server" ControlToValidate="ddlStateHQ" InitialValue="0" ErrorMessage="State is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Group" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblEntityType" runat="server" AssociatedControlID="ddlEntityType" CssClass="form-label">Entity Type</asp:Label>
                <asp:DropDownList ID="ddlEntityType" runat="server" CssClass="form-select"></asp:DropDownList>
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblFormType" runat="server" AssociatedControlID="ddlFormType" CssClass="form-label">Form Type</asp:Label>
                <asp:DropDownList ID="ddlFormType" runat="server" CssClass="form-select">
                    <asp:ListItem Value="0" Text="Select"></asp:ListItem>
                    <asp:ListItem Value="Income Tax" Text="Income Tax"></asp:ListItem>
                    <asp:ListItem Value="Franchise Tax" Text="Franchise Tax"></asp:ListItem>
                    <asp:ListItem Value="Composite Return" Text="Composite Return"></asp:ListItem>
                    <asp:ListItem Value="Withholding" Text="Withholding"></asp:ListItem>
                    <asp:ListItem Value="Annual Report" Text="Annual Report"></asp:ListItem>
                    <asp:ListItem Value="Estimated Tax" Text="Estimated Tax"></asp:ListItem>
                </asp:DropDownList>
                <asp:RequiredFieldValidator ID="rfvFormType" runat="server" ControlToValidate="ddlFormType" InitialValue="0" ErrorMessage="Form type is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Group" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblFormName" runat="server" AssociatedControlID="txtFormName" CssClass="form-label">Form Name</asp:Label>
                <asp:TextBox ID="txtFormName" runat="server" CssClass="form-control" MaxLength="200"></asp:TextBox>
                <asp:RequiredFieldValidator ID="rfvFormName" runat="server" ControlToValidate="txtFormName" ErrorMessage="Form name is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Group" />
            </div>
            <div class="col-md-8">
                <asp:Label ID="lblDescription" runat="server" AssociatedControlID="txtDescription" CssClass="form-label">Description</asp:Label>
                <asp:TextBox ID="txtDescription" runat="server" CssClass="form-control"></asp:TextBox>
            </div>
        </div>

        <div id="EditStateDateDetail" runat="server" class="row g-3 mt-1">
            <div class="col-md-4">
                <asp:Label ID="lblDueDate" runat="server" AssociatedControlID="txtDueDate" CssClass="form-label">Due Date</asp:Label>
                <stub:Html5TextBox ID="txtDueDate" runat="server" CssClass="form-control" TextMode="Date"></stub:Html5TextBox>
                <asp:RequiredFieldValidator ID="rfvDueDate1" runat="server" ControlToValidate="txtDueDate" ErrorMessage="Due date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="EditGroup" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblExtendedDueDate" runat="server" AssociatedControlID="txtExtendedDueDate" CssClass="form-label">Extended Due Date</asp:Label>
                <stub:Html5TextBox ID="txtExtendedDueDate" runat="server" CssClass="form-control" TextMode="Date"></stub:Html5TextBox>
                <asp:RequiredFieldValidator ID="rfvExtendedDueDate1" runat="server" ControlToValidate="txtExtendedDueDate" ErrorMessage="Extended due date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="EditGroup" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblExtendedMonth" runat="server" AssociatedControlID="txtExtendedMonth" CssClass="form-label">Extended Months</asp:Label>
                <stub:Html5TextBox ID="txtExtendedMonth" runat="server" CssClass="form-control" TextMode="Number"></stub:Html5TextBox>
                <asp:RequiredFieldValidator ID="rfvExtendedMonth1" runat="server" ControlToValidate="txtExtendedMonth" ErrorMessage="Extended months are required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="EditGroup" />
            </div>
        </div>

        <div id="AddStateDateDetail" runat="server" class="mt-3">
            <asp:UpdatePanel ID="UpdatePanel1" runat="server">
                <ContentTemplate>
                    <div class="d-flex justify-content-between align-items-center mb-2">
                        <h6 class="mb-0">Due dates</h6>
                        <asp:Button ID="btnAddContact" runat="server" Text="Add Date" CssClass="btn btn-outline-primary btn-sm" OnClick="AddNewDateDetail_Click" CausesValidation="false" />
                    </div>
                    <asp:Repeater ID="rptDateDetail" runat="server" OnItemDataBound="rptDateDetail_ItemDataBound">
                        <ItemTemplate>
                            <div class="row g-2 align-items-end border rounded p-2 mb-2 date-row">
                                <div class="col-md-4">
                                    <label class="form-label">Due Date</label>
                                    <stub:Html5TextBox ID="txtDueDate" runat="server" CssClass="form-control" TextMode="Date"></stub:Html5TextBox>
                                    <asp:RequiredFieldValidator ID="rfvDueDate" runat="server" ControlToValidate="txtDueDate" ErrorMessage="Due date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Group" />
                                </div>
                                <div class="col-md-4">
                                    <label class="form-label">Extended Due Date</label>
                                    <stub:Html5TextBox ID="txtExtendedDueDate" runat="server" CssClass="form-control" TextMode="Date"></stub:Html5TextBox>
                                    <asp:RequiredFieldValidator ID="rfvExtendedDueDate" runat="server" ControlToValidate="txtExtendedDueDate" ErrorMessage="Extended due date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Group" />
                                </div>
                                <div class="col-md-3">
                                    <label class="form-label">Extended Months</label>
                                    <stub:Html5TextBox ID="txtExtendedMonth" runat="server" CssClass="form-control" TextMode="Number"></stub:Html5TextBox>
                                    <asp:RequiredFieldValidator ID="rfvExtendedMonth" runat="server" ControlToValidate="txtExtendedMonth" ErrorMessage="Extended months are required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Group" />
                                </div>
                                <div class="col-md-1">
                                    <asp:Button ID="btnRemove" runat="server" Text="Remove" CssClass="btn btn-outline-danger btn-sm" OnClick="RemoveDateDetail_Click" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false" />
                                </div>
                            </div>
                        </ItemTemplate>
                    </asp:Repeater>
                </ContentTemplate>
            </asp:UpdatePanel>
        </div>

        <div class="mt-3">
            <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" ValidationGroup="View2Group" />
            <asp:Button ID="btnUpdate" runat="server" Text="Update" CssClass="btn btn-primary" OnClick="btnUpdate_Click" ValidationGroup="EditGroup" />
        </div>
    </div>
    <script type="text/javascript">
        function statetaxfunction() {
            $('.date-row input[type=number]').attr('min', 0).attr('max', 12);
        }
        $(function () { statetaxfunction(); });
    </script>
</asp:Content>
