<%@ Page Title="Register" Language="C#" MasterPageFile="~/Auth.Master" AutoEventWireup="true" CodeBehind="Register.aspx.cs" Inherits="ElreDor.Register" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div class="card shadow-sm">
        <div class="card-body">
            <h5 class="card-title mb-3">Register</h5>
            <div class="mb-3">
                <label class="form-label" for="<%= UserName.ClientID %>">Work e-mail</label>
                <asp:TextBox ID="UserName" runat="server" CssClass="form-control" TextMode="Email"></asp:TextBox>
                <asp:RequiredFieldValidator ID="rfvUserName" runat="server" ControlToValidate="UserName" ErrorMessage="Enter your e-mail." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Register" />
            </div>
            <div class="mb-3">
                <label class="form-label" for="<%= FirstName.ClientID %>">Full name (user name)</label>
                <asp:TextBox ID="FirstName" runat="server" CssClass="form-control"></asp:TextBox>
                <asp:RequiredFieldValidator ID="rfvFirstName" runat="server" ControlToValidate="FirstName" ErrorMessage="Enter your name." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Register" />
            </div>
            <div class="mb-3">
                <label class="form-label" for="<%= Password.ClientID %>">Password</label>
                <asp:TextBox ID="Password" runat="server" CssClass="form-control" TextMode="Password"></asp:TextBox>
                <div class="form-text">At least 8 characters, with an upper-case letter, a number and a special character.</div>
                <asp:RequiredFieldValidator ID="rfvPassword" runat="server" ControlToValidate="Password" ErrorMessage="Enter a password." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Register" />
            </div>
            <div class="mb-3">
                <label class="form-label" for="<%= ConfirmPassword.ClientID %>">Confirm password</label>
                <asp:TextBox ID="ConfirmPassword" runat="server" CssClass="form-control" TextMode="Password"></asp:TextBox>
                <asp:RequiredFieldValidator ID="rfvConfirmPassword" runat="server" ControlToValidate="ConfirmPassword" ErrorMessage="Confirm the password." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Register" />
            </div>
            <asp:HiddenField ID="hfCaptchaToken" runat="server" />
            <div id="captchaDivRegister" class="cf-turnstile mb-3" data-callback="onRegisterCaptcha"></div>
            <asp:Button ID="btnRegister" runat="server" Text="Register" CssClass="btn btn-primary w-100" OnClick="btnRegister_Click" ValidationGroup="Register" />
            <div class="mt-3 text-center">
                Already registered? <asp:LinkButton ID="loginButton" runat="server" OnClick="loginButtonButton_Click" CausesValidation="false">Sign in</asp:LinkButton>
            </div>
        </div>
    </div>
    <script>
        function onRegisterCaptcha(token) { document.getElementById('<%= hfCaptchaToken.ClientID %>').value = token; }
    </script>
</asp:Content>
