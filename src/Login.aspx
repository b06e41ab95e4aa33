<%@ Page Title="Login" Language="C#" MasterPageFile="~/Auth.Master" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="ElreDor.Login" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:HiddenField ID="hfFingerprint" runat="server" />
    <asp:HiddenField ID="hfLoginMode" runat="server" />
    <asp:HiddenField ID="deviceFingerprint" runat="server" />
    <asp:HiddenField ID="hdnLoginLink" runat="server" />
    <div class="card shadow-sm">
        <div class="card-body">
            <asp:Panel ID="pnlLogin" runat="server" DefaultButton="btnLogin">
                <h5 class="card-title mb-3">Sign in</h5>
                <div class="mb-3">
                    <label for="<%= txtUsername.ClientID %>" class="form-label">User name or e-mail</label>
                    <asp:TextBox ID="txtUsername" runat="server" CssClass="form-control" autocomplete="username"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtUsername" ErrorMessage="Enter your user name or e-mail." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Login" />
                </div>
                <div id="div_pwd" runat="server" visible="false" class="mb-3">
                    <label for="<%= txtPassword.ClientID %>" class="form-label">Password</label>
                    <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" CssClass="form-control" autocomplete="current-password"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtPassword" ErrorMessage="Enter your password." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Login" />
                </div>
                <asp:HiddenField ID="hfLoginCaptchaToken" runat="server" />
                <div class="form-check mb-3">
                    <asp:CheckBox ID="chkRememberMe" runat="server" CssClass="form-check-input-wrapper" Text=" Remember me" />
                </div>
                <asp:Button ID="btnLogin" runat="server" Text="Send sign-in link" CssClass="btn btn-primary w-100" OnClick="btnLogin_Click" ValidationGroup="Login" />
                <div class="mt-3 text-center">
                    <asp:LinkButton ID="changeforgetPass" runat="server" OnClick="changeforgetPass_Click" CausesValidation="false">Forgot password?</asp:LinkButton>
                    &middot; <a href="Register.aspx">Register</a>
                </div>
                <asp:Literal ID="lblMessage" runat="server"></asp:Literal>
            </asp:Panel>
            <asp:Panel ID="pnlResetPassword" runat="server" Visible="false" DefaultButton="btnSendResetLink">
                <h5 class="card-title mb-3">Reset password</h5>
                <div class="mb-3">
                    <label for="<%= txtResetEmail.ClientID %>" class="form-label">E-mail</label>
                    <asp:TextBox ID="txtResetEmail" runat="server" CssClass="form-control" TextMode="Email"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvResetEmail" runat="server" ControlToValidate="txtResetEmail" ErrorMessage="Enter your e-mail." CssClass="text-danger small" Display="Dynamic" ValidationGroup="Reset" />
                </div>
                <asp:HiddenField ID="hfResetCaptchaToken" runat="server" />
                <asp:Button ID="btnSendResetLink" runat="server" Text="Send reset link" CssClass="btn btn-primary w-100" OnClick="changeforgetPass_Click" ValidationGroup="Reset" />
                <div class="mt-3 text-center"><a href="Login.aspx">Back to sign in</a></div>
                <asp:Literal ID="lblResetMessage" runat="server"></asp:Literal>
            </asp:Panel>
            <div id="captchaDivLogin" class="cf-turnstile"></div>
            <div id="captchaDivReset"></div>
        </div>
    </div>
</asp:Content>
