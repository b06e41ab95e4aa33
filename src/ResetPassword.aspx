<%@ Page Title="Reset password" Language="C#" MasterPageFile="~/Auth.Master" AutoEventWireup="true" CodeBehind="ResetPassword.aspx.cs" Inherits="ElreDor.ResetPassword" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div id="loader" class="text-center" style="display:none;"><div class="spinner-border text-primary" role="status"></div></div>
    <div class="card shadow-sm">
        <div class="card-body">
            <h5 class="card-title mb-3">Reset password</h5>
            <div class="mb-3">
                <label class="form-label" for="<%= UserName.ClientID %>">User name or e-mail</label>
                <asp:TextBox ID="UserName" runat="server" CssClass="form-control"></asp:TextBox>
            </div>
            <asp:Panel ID="pnlSecurityQuestions" runat="server" Visible="false">
                <p class="small text-muted">Answer your security questions.</p>
                <asp:HiddenField ID="hfQuestionId1" runat="server" />
                <asp:HiddenField ID="hfQuestionId2" runat="server" />
                <asp:HiddenField ID="hfQuestionId3" runat="server" />
                <div class="mb-3"><asp:Label ID="lblQ1" runat="server" CssClass="form-label d-block"></asp:Label><asp:TextBox ID="txtAnswer1" runat="server" CssClass="form-control"></asp:TextBox></div>
                <div class="mb-3"><asp:Label ID="lblQ2" runat="server" CssClass="form-label d-block"></asp:Label><asp:TextBox ID="txtAnswer2" runat="server" CssClass="form-control"></asp:TextBox></div>
                <div class="mb-3"><asp:Label ID="lblQ3" runat="server" CssClass="form-label d-block"></asp:Label><asp:TextBox ID="txtAnswer3" runat="server" CssClass="form-control" Visible="false"></asp:TextBox></div>
            </asp:Panel>
            <asp:Panel ID="pnlPasswordFields" runat="server" Visible="false">
                <div class="mb-3">
                    <label class="form-label" for="<%= Password.ClientID %>">New password</label>
                    <asp:TextBox ID="Password" runat="server" CssClass="form-control" TextMode="Password"></asp:TextBox>
                    <div class="form-text">At least 8 characters, with an upper-case letter, a number and a special character.</div>
                </div>
                <div class="mb-3">
                    <label class="form-label" for="<%= ConfirmPassword.ClientID %>">Confirm new password</label>
                    <asp:TextBox ID="ConfirmPassword" runat="server" CssClass="form-control" TextMode="Password"></asp:TextBox>
                </div>
            </asp:Panel>
            <asp:HiddenField ID="hfCaptchaToken" runat="server" />
            <div id="captchaDivResetPw" class="cf-turnstile mb-3" data-callback="onResetCaptcha"></div>
            <asp:Button ID="HiddenButton" runat="server" Text="Continue" CssClass="btn btn-primary w-100" OnClick="HiddenButton_Click" OnClientClick="showLoader();" />
            <div class="mt-3 text-center"><a href="Login.aspx">Back to sign in</a></div>
        </div>
    </div>
    <script>
        function showLoader() { var l = document.getElementById('loader'); if (l) { l.style.display = 'block'; } }
        function onResetCaptcha(token) { document.getElementById('<%= hfCaptchaToken.ClientID %>').value = token; }
    </script>
</asp:Content>
