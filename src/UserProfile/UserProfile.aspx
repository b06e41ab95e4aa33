<%@ Page Title="My profile" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="UserProfile.aspx.cs" Inherits="ElreDor.UserProfile.UserProfile" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link href="/lib/select2/dist/css/select2.min.css" rel="stylesheet" />
    <script src="/lib/select2/dist/js/select2.min.js"></script>
    <h4 class="mb-3">Profile</h4>
    <div class="card mb-3">
        <div class="card-body">
            <div class="row g-3">
                <div class="col-md-6">
                    <label class="form-label" for="<%= txtFullName.ClientID %>">Full name</label>
                    <asp:TextBox ID="txtFullName" runat="server" CssClass="form-control"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvFullName" runat="server" ControlToValidate="txtFullName" ErrorMessage="Enter the full name." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" />
                </div>
                <div class="col-md-6">
                    <label class="form-label" for="<%= txtPreferredName.ClientID %>">Preferred name</label>
                    <asp:TextBox ID="txtPreferredName" runat="server" CssClass="form-control"></asp:TextBox>
                </div>
                <div class="col-md-6">
                    <label class="form-label" for="<%= txtEmail.ClientID %>">E-mail</label>
                    <asp:TextBox ID="txtEmail" runat="server" CssClass="form-control"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Enter the e-mail." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" />
                    <asp:RegularExpressionValidator ID="revEmail" runat="server" ControlToValidate="txtEmail" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" ErrorMessage="Enter a valid e-mail." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" />
                </div>
                <div class="col-md-3">
                    <label class="form-label" for="<%= ddlJobTitle.ClientID %>">Job title</label>
                    <asp:DropDownList ID="ddlJobTitle" runat="server" CssClass="form-select"></asp:DropDownList>
                </div>
                <div class="col-md-3">
                    <label class="form-label" for="<%= ddlEmploymentType.ClientID %>">Employment type</label>
                    <asp:DropDownList ID="ddlEmploymentType" runat="server" CssClass="form-select"></asp:DropDownList>
                </div>
                <div class="col-md-3">
                    <label class="form-label" for="<%= txtWorkingHours.ClientID %>">Working hours per day</label>
                    <asp:TextBox ID="txtWorkingHours" runat="server" CssClass="form-control"></asp:TextBox>
                    <asp:RegularExpressionValidator ID="revWorkingHours" runat="server" ControlToValidate="txtWorkingHours" ValidationExpression="^\d{1,2}$" ErrorMessage="Whole hours only." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" />
                    <asp:RangeValidator ID="rvWorkingHours" runat="server" ControlToValidate="txtWorkingHours" Type="Integer" MinimumValue="1" MaximumValue="24" ErrorMessage="Between 1 and 24." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" />
                </div>
                <div class="col-md-3">
                    <label class="form-label" for="<%= txtBusinessContact.ClientID %>">Business phone</label>
                    <asp:TextBox ID="txtBusinessContact" runat="server" CssClass="form-control"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvBusinessContact" runat="server" ControlToValidate="txtBusinessContact" ErrorMessage="Enter the business phone." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" />
                </div>
                <div class="col-md-3">
                    <label class="form-label" for="<%= txtMobileContact.ClientID %>">Mobile phone</label>
                    <asp:TextBox ID="txtMobileContact" runat="server" CssClass="form-control"></asp:TextBox>
                </div>
                <div class="col-md-3">
                    <asp:Label ID="lblLocation" runat="server" CssClass="form-label d-block" AssociatedControlID="ddlLocation">Location</asp:Label>
                    <asp:DropDownList ID="ddlLocation" runat="server" CssClass="form-select"></asp:DropDownList>
                    <asp:RequiredFieldValidator ID="rfvLocation" runat="server" ControlToValidate="ddlLocation" InitialValue="0" ErrorMessage="Choose a location." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" />
                </div>
                <div class="col-md-6">
                    <asp:Label ID="lblManagerDisplay" runat="server" CssClass="form-label d-block" AssociatedControlID="ddlManager">Managers</asp:Label>
                    <asp:ListBox ID="ddlManager" runat="server" SelectionMode="Multiple" CssClass="form-select"></asp:ListBox>
                    <asp:HiddenField ID="hfManagerIds" runat="server" />
                </div>
                <div class="col-md-3">
                    <asp:Label ID="lblFullTimeHireDate" runat="server" CssClass="form-label d-block" AssociatedControlID="txtFullTimeHireDate">Full-time hire date</asp:Label>
                    <asp:TextBox ID="txtFullTimeHireDate" runat="server" CssClass="form-control"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvFullTimeHireDate" runat="server" ControlToValidate="txtFullTimeHireDate" ErrorMessage="Enter the hire date." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" Enabled="false" />
                </div>
                <div class="col-md-3">
                    <asp:Label ID="lblLastPromotionDate" runat="server" CssClass="form-label d-block" AssociatedControlID="txtLastPromotionDate">Last promotion date</asp:Label>
                    <asp:TextBox ID="txtLastPromotionDate" runat="server" CssClass="form-control"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvLastPromotionDate" runat="server" ControlToValidate="txtLastPromotionDate" ErrorMessage="Enter the promotion date." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Profile" Enabled="false" />
                </div>
            </div>
        </div>
    </div>
    <div class="card mb-3">
        <div class="card-header">Security questions</div>
        <div class="card-body">
            <asp:HiddenField ID="hfHasSecurityAnswer" runat="server" />
            <asp:HiddenField ID="hfSecurityQuestion1" runat="server" />
            <asp:HiddenField ID="hfSecurityQuestion2" runat="server" />
            <asp:HiddenField ID="hfSecurityQuestion3" runat="server" />
            <div class="row g-3">
                <div class="col-md-4"><asp:Label ID="lblSecurityQuestion1" runat="server" CssClass="form-label d-block"></asp:Label><asp:TextBox ID="txtSecurityAnswer1" runat="server" CssClass="form-control" placeholder="New answer (leave empty to keep)"></asp:TextBox></div>
                <div class="col-md-4"><asp:Label ID="lblSecurityQuestion2" runat="server" CssClass="form-label d-block"></asp:Label><asp:TextBox ID="txtSecurityAnswer2" runat="server" CssClass="form-control" placeholder="New answer (leave empty to keep)"></asp:TextBox></div>
                <div class="col-md-4"><asp:Label ID="lblSecurityQuestion3" runat="server" CssClass="form-label d-block"></asp:Label><asp:TextBox ID="txtSecurityAnswer3" runat="server" CssClass="form-control" placeholder="New answer (leave empty to keep)"></asp:TextBox></div>
            </div>
            <div class="row g-2 mt-3 align-items-end">
                <div class="col-md-4">
                    <label class="form-label" for="currentPassword">Check your current password</label>
                    <input type="password" id="currentPassword" class="form-control" autocomplete="current-password" />
                </div>
                <div class="col-md-4"><button type="button" class="btn btn-outline-secondary" onclick="checkCurrentPassword();">Check</button> <span id="passwordCheckResult" class="ms-2"></span></div>
            </div>
        </div>
    </div>
    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" ValidationGroup="Profile" OnClientClick="syncManagerIds();" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-secondary" OnClick="btnCancel_Click" CausesValidation="false" />
    <script>
        function initManagerSelect2() {
            if ($.fn.select2) { $('#<%= ddlManager.ClientID %>').select2({ width: '100%', placeholder: 'Managers' }); }
        }
        function syncManagerIds() {
            var v = $('#<%= ddlManager.ClientID %>').val() || [];
            $('#<%= hfManagerIds.ClientID %>').val(v.join(','));
        }
        function checkCurrentPassword() {
            $.ajax({
                type: 'POST', url: '/UserProfile/UserProfile.aspx/VerifyUserPassword', contentType: 'application/json; charset=utf-8', dataType: 'json',
                data: JSON.stringify({ password: $('#currentPassword').val() })
            }).done(function (r) {
                $('#passwordCheckResult').text(r.d ? 'The password is correct.' : 'The password is not correct.').attr('class', r.d ? 'ms-2 text-success' : 'ms-2 text-danger');
            }).fail(function () { toastr.error('Could not check the password.'); });
        }
    </script>
</asp:Content>
