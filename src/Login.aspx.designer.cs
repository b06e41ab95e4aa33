namespace ElreDor
{
    public partial class Login
    {
        protected global::System.Web.UI.WebControls.HiddenField hfFingerprint;
        protected global::System.Web.UI.WebControls.HiddenField hfLoginMode;
        protected global::System.Web.UI.WebControls.Panel pnlLogin;
        protected global::System.Web.UI.WebControls.TextBox txtUsername;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_pwd;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.HiddenField hfLoginCaptchaToken;
        protected global::System.Web.UI.WebControls.CheckBox chkRememberMe;
        protected global::System.Web.UI.WebControls.LinkButton changeforgetPass;
        protected global::System.Web.UI.WebControls.HiddenField deviceFingerprint;
        protected global::System.Web.UI.WebControls.Button btnLogin;
        protected global::System.Web.UI.WebControls.Literal lblMessage;
        protected global::System.Web.UI.WebControls.Panel pnlResetPassword;
        protected global::System.Web.UI.WebControls.TextBox txtResetEmail;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvResetEmail;
        protected global::System.Web.UI.WebControls.HiddenField hfResetCaptchaToken;
        protected global::System.Web.UI.WebControls.Button btnSendResetLink;
        protected global::System.Web.UI.WebControls.Literal lblResetMessage;
        protected global::System.Web.UI.WebControls.HiddenField hdnLoginLink;
    }
}
