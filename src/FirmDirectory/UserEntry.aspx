<%@ Page Title="Employee Contact" Language="C#" AutoEventWireup="true" CodeBehind="UserEntry.aspx.cs" Inherits="ElreDor.FirmDirectory.UserEntry" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3"><%= string.IsNullOrEmpty(Request.QueryString["User_Id"]) ? "Add Employee Contact" : "Edit Employee Contact" %></h4>
        <div class="card">
            <div class="card-body">
                <div class="row g-3">
                    <div class="col-md-4">
                        <label class="form-label">Name *</label>
                        <asp:TextBox ID="txtFullName" runat="server" CssClass="form-control" MaxLength="200"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvFullName" runat="server" ControlToValidate="txtFullName" ErrorMessage="Name is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="entry"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Title</label>
                        <asp:DropDownList ID="ddlJobTitle" runat="server" CssClass="form-select"></asp:DropDownList>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Email *</label>
                        <asp:TextBox ID="txtEmail" runat="server" CssClass="form-control" MaxLength="256"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvEmail" runat="server" ControlToValidate="txtEmail" ErrorMessage="Email is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="entry"></asp:RequiredFieldValidator>
                        <asp:RegularExpressionValidator ID="revEmail" runat="server" ControlToValidate="txtEmail" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" ErrorMessage="Enter a valid email." CssClass="text-danger small" Display="Dynamic" ValidationGroup="entry"></asp:RegularExpressionValidator>
                    </div>
                    <div class="col-md-4">
                        <label class="form-label">Zoom number *</label>
                        <asp:TextBox ID="txtBusinessContact" runat="server" CssClass="form-control" MaxLength="50"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvBusinessContact" runat="server" ControlToValidate="txtBusinessContact" ErrorMessage="Zoom number is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="entry"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblLocation" runat="server" AssociatedControlID="ddlLocation" CssClass="form-label" Text="Location *"></asp:Label>
                        <asp:DropDownList ID="ddlLocation" runat="server" CssClass="form-select"></asp:DropDownList>
                        <asp:RequiredFieldValidator ID="rfvLocation" runat="server" ControlToValidate="ddlLocation" InitialValue="0" ErrorMessage="Location is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="entry"></asp:RequiredFieldValidator>
                    </div>
                    <div class="col-md-4">
                        <asp:Label ID="lblFullTimeHireDate" runat="server" AssociatedControlID="txtFullTimeHireDate" CssClass="form-label" Text="Start date * (MM/dd/yyyy)"></asp:Label>
                        <asp:TextBox ID="txtFullTimeHireDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                        <asp:RequiredFieldValidator ID="rfvFullTimeHireDate" runat="server" ControlToValidate="txtFullTimeHireDate" ErrorMessage="Start date is required." CssClass="text-danger small" Display="Dynamic" ValidationGroup="entry"></asp:RequiredFieldValidator>
                    </div>
                </div>
            </div>
            <div class="card-footer d-flex gap-2">
                <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" ValidationGroup="entry" OnClick="btnSave_Click" />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="btn btn-outline-secondary" CausesValidation="false" OnClick="btnCancel_Click" />
            </div>
        </div>
    </div>
    <script type="text/javascript">
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } });
    </script>
</asp:Content>
