// Stand-in for AjaxControlToolkit (not served by NuGet): AsyncFileUpload as a plain file upload whose
// UploadedComplete event is raised on the postback that carries a file. The HTMLEditor namespace is
// only imported by the code, so it is empty.
using System;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public class AsyncFileUpload : FileUpload
    {
        public event EventHandler UploadedComplete;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page != null && Page.IsPostBack && HasFile)
                UploadedComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace AjaxControlToolkit.HTMLEditor
{
    internal static class NamespaceMarker { }
}
