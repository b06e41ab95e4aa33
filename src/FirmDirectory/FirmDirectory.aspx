<%@ Page Title="Firm User" Language="C#" AutoEventWireup="true" CodeBehind="FirmDirectory.aspx.cs" Inherits="ElreDor.FirmDirectory.FirmDirectory" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link rel="stylesheet" href="/lib/select2/dist/css/select2.min.css" />
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0"><%= string.IsNullOrEmpty(Request.QueryString["User_Id"]) ? "Add Firm User" : "Edit Firm User" %></h4>
            <a href="FirmDirectoryDetail.aspx" class="btn btn-outline-secondary btn-sm"><i class="fa fa-arrow-left"></i> Back</a>
        </div>
        <div class="card">
            <div class="card-body">
                <div class="row g-3">
                    <div class="col-md-4">
                        <label class="form-label">Full name *</label>
                        <asp:TextBox ID="txtPrefered" runat="server" CssClass="form-control" MaxLength="200"></asp:TextBox>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Preferred name *</label>
                        <asp:TextBox ID="txtFullName" runat="server" CssClass="form-control" MaxLength="200"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvFullName" runat="server" ControlToValidate="txtFullName" ErrorMessage="Preferred name is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Employment type *</label>
                        <asp:DropDownList ID="ddlEmploymentType" runat="server" CssClass="form-select"></asp:DropDownList>
                        <asp:RequiredFieldValidator ID="rfvEmploymentType" runat="server" ControlToValidate="ddlEmploymentType" InitialValue="0" ErrorMessage="Employment type is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblWorkingHours" runat="server" AssociatedControlID="txtWorkingHours" CssClass="form-label" Text="Minimum working hours *"></asp:Label>
                        <asp:TextBox ID="txtWorkingHours" runat="server" CssClass="form-control"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvWorkingHours" runat="server" ControlToValidate="txtWorkingHours" ErrorMessage="Working hours are required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                        <asp:RegularExpressionValidator ID="revWorkingHours" runat="server" ControlToValidate="txtWorkingHours" ValidationExpression="^\d+(\.\d+)?$" ErrorMessage="Enter a number." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RegularExpressionValidator>
                        <asp:RangeValidator ID="rvWorkingHours" runat="server" ControlToValidate="txtWorkingHours" MinimumValue="0" MaximumValue="80" Type="Double" ErrorMessage="Between 0 and 80." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RangeValidator>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Job title</label>
                        <asp:DropDownList ID="ddlJobTitle" runat="server" CssClass="form-select"></asp:DropDownList>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Email *</label>
                        <asp:TextBox ID="txtEmail" runat="server" CssClass="form-control" MaxLength="256"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Email is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                        <asp:RegularExpressionValidator ID="revEmail" runat="server" ControlToValidate="txtEmail" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" ErrorMessage="Enter a valid email." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RegularExpressionValidator>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Business contact *</label>
                        <asp:TextBox ID="txtBusinessContact" runat="server" CssClass="form-control" MaxLength="50"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvBusinessContact" runat="server" ControlToValidate="txtBusinessContact" ErrorMessage="Business contact is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Mobile contact</label>
                        <asp:TextBox ID="txtMobileContact" runat="server" CssClass="form-control" MaxLength="50"></asp:TextBox>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblLocation" runat="server" AssociatedControlID="ddlLocation" CssClass="form-label" Text="Location *"></asp:Label>
                        <asp:DropDownList ID="ddlLocation" runat="server" CssClass="form-select"></asp:DropDownList>
                        <asp:RequiredFieldValidator ID="rfvLocation" runat="server" ControlToValidate="ddlLocation" InitialValue="0" ErrorMessage="Location is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Managers</label>
                        <asp:ListBox ID="ddlManager" runat="server" CssClass="form-select" SelectionMode="Multiple"></asp:ListBox>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblFullTimeHireDate" runat="server" AssociatedControlID="txtFullTimeHireDate" CssClass="form-label" Text="Full-time hire date * (MM/dd/yyyy)"></asp:Label>
                        <asp:TextBox ID="txtFullTimeHireDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvFullTimeHireDate" runat="server" ControlToValidate="txtFullTimeHireDate" ErrorMessage="Hire date is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblLastPromotionDate" runat="server" AssociatedControlID="txtLastPromotionDate" CssClass="form-label" Text="Last promotion date (MM/dd/yyyy)"></asp:Label>
                        <asp:TextBox ID="txtLastPromotionDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvLastPromotionDate" runat="server" ControlToValidate="txtLastPromotionDate" Enabled="false" ErrorMessage="Last promotion date is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="firmUser"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4 d-flex align-items-end gap-4">
                        <asp:CheckBox ID="chkExceptionalReimbursement" runat="server" Text=" Exception granted (reimbursement)" />
                        <asp:CheckBox ID="chkEvaluator" runat="server" Text=" Evaluator" />
                    </div>
                </div>
            </div>
            <div class="card-footer d-flex gap-2">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="firmUser" OnClick="btnSave_Click" OnClientClick="if (Page_ClientValidate('firmUser')) { showPageLoader(); return true; } return false;" />
                <% if (!string.IsNullOrEmpty(Request.QueryString["User_Id"])) { %>
                <asp:Button ID="btnResetSecurityAccess" runat="server" Text="Reset security access" CssClass="btn btn-outline-info" CausesValidation="false" OnClick="btnResetSecurityAccess_Click" OnClientClick="return confirm('Reset security access and send a new login link?');" />
                <% } %>
                <a href="FirmDirectoryDetail.aspx" class="btn btn-outline-secondary">Cancel</a>
            </div>
        </div>
    </div>
    <asp:HiddenField ID="hfUserId" runat="server" />

    <script src="/lib/select2/dist/js/select2.min.js"></script>
    <script type="text/javascript">
        function initManagerSelect2() {
            $('#<%= ddlManager.ClientID %>').select2({ width: '100%', placeholder: 'Select managers' });
        }
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } });
    </script>
</asp:Content>
