namespace ElreDor
{
    public partial class Register
    {
        protected global::System.Web.UI.WebControls.HiddenField hfCaptchaToken;
        protected global::System.Web.UI.WebControls.TextBox UserName;
        protected global::System.Web.UI.WebControls.TextBox FirstName;
        protected global::System.Web.UI.WebControls.TextBox Password;
        protected global::System.Web.UI.WebControls.TextBox ConfirmPassword;
    }
}
