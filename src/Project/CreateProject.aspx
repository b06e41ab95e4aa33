<%@ Page Title="Create Project" Language="C#" AutoEventWireup="true" CodeBehind="CreateProject.aspx.cs" Inherits="ElreDor.Project.CreateProject" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Project</h4>
            <a href="Projects.aspx" class="btn btn-outline-secondary btn-sm"><i class="fa fa-list"></i> All Projects</a>
        </div>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <asp:ValidationSummary ID="ValidationSummary1" runat="server" ValidationGroup="Project" CssClass="alert alert-danger" DisplayMode="BulletList" />

        <div class="card mb-3">
            <div class="card-body">
                <div class="row g-3">
                    <div class="col-md-4">
                        <asp:Label ID="lblProjectName" runat="server" AssociatedControlID="ddProjectName" CssClass="form-label" Text="Project Name" />
                        <asp:DropDownList ID="ddProjectName" runat="server" CssClass="form-select" />
                        <asp:RequiredFieldValidator ID="rfvProjectName" runat="server" ControlToValidate="ddProjectName" InitialValue="0" ValidationGroup="Project" ErrorMessage="Project name is required." Display="Dynamic" CssClass="text-danger small" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblClient" runat="server" AssociatedControlID="ddlClient" CssClass="form-label" Text="Client" />
                        <asp:DropDownList ID="ddlClient" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlClient_SelectedIndexChanged" />
                        <asp:RequiredFieldValidator ID="rfvClient" runat="server" ControlToValidate="ddlClient" InitialValue="0" ValidationGroup="Project" ErrorMessage="Client is required." Display="Dynamic" CssClass="text-danger small" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblEntity" runat="server" AssociatedControlID="ddlEntity" CssClass="form-label" Text="Entity" />
                        <asp:DropDownList ID="ddlEntity" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlEntity_SelectedIndexChanged" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblLocation" runat="server" AssociatedControlID="ddlLocation" CssClass="form-label" Text="Location" />
                        <asp:DropDownList ID="ddlLocation" runat="server" CssClass="form-select" />
                        <asp:RequiredFieldValidator ID="rfvLocation" runat="server" ControlToValidate="ddlLocation" InitialValue="0" ValidationGroup="Project" ErrorMessage="Location is required." Display="Dynamic" CssClass="text-danger small" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblProjectLead" runat="server" AssociatedControlID="ddlProjectLead" CssClass="form-label" Text="Project Lead" />
                        <asp:DropDownList ID="ddlProjectLead" runat="server" CssClass="form-select" />
                        <asp:RequiredFieldValidator ID="rfvProjectLead" runat="server" ControlToValidate="ddlProjectLead" InitialValue="0" ValidationGroup="Project" ErrorMessage="Project lead is required." Display="Dynamic" CssClass="text-danger small" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblLeadDeadline" runat="server" AssociatedControlID="txtLeadDeadline" CssClass="form-label" Text="Lead Deadline" />
                        <asp:TextBox ID="txtLeadDeadline" runat="server" CssClass="form-control datepicker" placeholder="MM-dd-yyyy" autocomplete="off" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtLeadDeadline" ValidationGroup="Project" ErrorMessage="Lead deadline is required." Display="Dynamic" CssClass="text-danger small" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblProjectCoLead" runat="server" AssociatedControlID="ddlProjectCoLead" CssClass="form-label" Text="Project Co-Lead" />
                        <asp:DropDownList ID="ddlProjectCoLead" runat="server" CssClass="form-select" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblcoLeadDeadline" runat="server" AssociatedControlID="txtcoLeadDeadline" CssClass="form-label" Text="Co-Lead Deadline" />
                        <asp:TextBox ID="txtcoLeadDeadline" runat="server" CssClass="form-control datepicker" placeholder="MM-dd-yyyy" autocomplete="off" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblExternalDeadline" runat="server" AssociatedControlID="txtExternalDeadline" CssClass="form-label" Text="External Deadline" />
                        <asp:TextBox ID="txtExternalDeadline" runat="server" CssClass="form-control datepicker" placeholder="MM-dd-yyyy" autocomplete="off" />
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblInternalDeadline" runat="server" AssociatedControlID="txtInternalDeadline" CssClass="form-label" Text="Internal Deadline" />
                        <asp:TextBox ID="txtInternalDeadline" runat="server" CssClass="form-control datepicker" placeholder="MM-dd-yyyy" autocomplete="off" />
                    </div>
                    <div id="FederalTax" runat="server" class="col-md-4">
                        <asp:Label ID="lblFederalTaxReturn" runat="server" AssociatedControlID="ddlFederalTaxReturn" CssClass="form-label" Text="Federal Tax Return" />
                        <asp:DropDownList ID="ddlFederalTaxReturn" runat="server" CssClass="form-select">
                            <asp:ListItem Value="Select" Text="Select" />
                            <asp:ListItem Value="1040" Text="1040" />
                            <asp:ListItem Value="1041" Text="1041" />
                            <asp:ListItem Value="1065" Text="1065" />
                            <asp:ListItem Value="1120" Text="1120" />
                            <asp:ListItem Value="1120S" Text="1120S" />
                            <asp:ListItem Value="990" Text="990" />
                        </asp:DropDownList>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblDueDate" runat="server" AssociatedControlID="txtDueDate" CssClass="form-label" Text="Due Date" />
                        <asp:TextBox ID="txtDueDate" runat="server" CssClass="form-control datepicker" placeholder="MM-dd-yyyy" autocomplete="off" />
                    </div>
                    <div class="col-md-4 d-flex align-items-end">
                        <div class="form-check">
                            <asp:CheckBox ID="chkExtension" runat="server" CssClass="form-check-input-wrap" />
                            <asp:Label ID="lblExtension" runat="server" AssociatedControlID="chkExtension" CssClass="form-check-label" Text="Extension" />
                        </div>
                    </div>
                </div>
            </div>
        </div>

        <div class="card mb-3">
            <div class="card-header">Services</div>
            <div class="card-body">
                <table class="table table-sm align-middle mb-0" id="servicesTable">
                    <thead><tr><th style="width:60px"></th><th>Service</th><th style="width:220px">Deadline</th></tr></thead>
                    <tbody>
                        <asp:Repeater ID="rptServices" runat="server" OnItemDataBound="rptServices_ItemDataBound">
                            <ItemTemplate>
                                <tr>
                                    <td><asp:CheckBox ID="chkService" runat="server" /></td>
                                    <td><asp:Label ID="lblServiceName" runat="server" Text='<%# Eval("TaskCategory") %>' /></td>
                                    <td><asp:TextBox ID="txtServiceDate" runat="server" CssClass="form-control form-control-sm datepicker" placeholder="MM-dd-yyyy" autocomplete="off" /></td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                    </tbody>
                </table>
            </div>
        </div>

        <div class="card mb-3">
            <div class="card-header d-flex justify-content-between align-items-center">
                <span>Tiers</span>
            </div>
            <div class="card-body">
                <asp:UpdatePanel ID="UpdatePanel1" runat="server">
                    <ContentTemplate>
                        <asp:Button ID="btnAddTier" runat="server" Text="Add Tier" CssClass="btn btn-outline-primary btn-sm mb-2" OnClick="AddTier_Click" CausesValidation="false" />
                        <asp:Repeater ID="TierRepeater" runat="server" OnItemDataBound="TierRepeater_ItemDataBound">
                            <ItemTemplate>
                                <div class="row g-2 align-items-center mb-2 tier-row">
                                    <div class="col-auto" style="min-width:80px"><asp:Label ID="lblTier" runat="server" CssClass="fw-semibold" /></div>
                                    <div class="col-md-4">
                                        <asp:DropDownList ID="ddlUser" runat="server" CssClass="form-select form-select-sm" AutoPostBack="true" OnSelectedIndexChanged="ddlUserTier_SelectedIndexChanged" />
                                        <asp:RequiredFieldValidator ID="rfvProjectLead" runat="server" ControlToValidate="ddlUser" InitialValue="0" ValidationGroup="Project" ErrorMessage="Select a user for each tier." Display="Dynamic" CssClass="text-danger small" />
                                    </div>
                                    <div class="col-auto">
                                        <asp:Button ID="btnRemoveTier" runat="server" Text="Remove" CssClass="btn btn-outline-danger btn-sm" OnClick="RemoveTier_Click" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false" />
                                    </div>
                                </div>
                            </ItemTemplate>
                        </asp:Repeater>
                    </ContentTemplate>
                </asp:UpdatePanel>
            </div>
        </div>

        <div class="d-flex gap-2">
            <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" ValidationGroup="Project" OnClientClick="if (typeof(Page_ClientValidate) !== 'function' || Page_ClientValidate('Project')) { showPageLoader(); return true; } Page_BlockSubmit = false; window.validation_result = true; return false;" />
            <asp:Button ID="Button1" runat="server" Text="Cancel" CssClass="btn btn-outline-secondary" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>
    </div>
    <script type="text/javascript">
        // A service's deadline box, rendered disabled while its service is unticked, follows its checkbox.
        $('#servicesTable').on('change', 'input[type=checkbox]', function () { $(this).closest('tr').find('input[type=text]').prop('disabled', !this.checked); });
    </script>
</asp:Content>
