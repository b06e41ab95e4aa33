// Stand-ins (not Microsoft's code) for ASP.NET 4.5 web control behaviour that Mono's System.Web lacks.
//
// MultiFileUpload: the multi-file members that ASP.NET 4.5 added to FileUpload (AllowMultiple,
// HasFiles, PostedFiles) and that Mono's System.Web does not have, so code calling them on a plain FileUpload
// fails under Mono with MissingMethodException. A page whose code uses them declares this control instead
// (designer field of this type; markup <stub:MultiFileUpload> after
// <%@ Register TagPrefix="stub" Namespace="ElreDor.Stubs" Assembly="ElreDor" %>).
//
// Html5TextBox and DisabledDropDownList: TextBox and DropDownList rendering that Mono gets wrong (below).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace ElreDor.Stubs
{
    public class MultiFileUpload : System.Web.UI.WebControls.FileUpload
    {
        /// <summary>Renders the input with the multiple attribute.</summary>
        public new bool AllowMultiple { get; set; }

        /// <summary>Every file posted under this control's name (empty file inputs left out).</summary>
        public new IList<HttpPostedFile> PostedFiles
        {
            get
            {
                var files = new List<HttpPostedFile>();
                if (Page == null || !Page.IsPostBack)
                    return files;
                HttpFileCollection posted = Page.Request.Files;
                for (int i = 0; i < posted.Count; i++)
                {
                    if (posted.GetKey(i) == UniqueID && posted.Get(i) != null && !string.IsNullOrEmpty(posted.Get(i).FileName))
                        files.Add(posted.Get(i));
                }
                return files;
            }
        }

        public new bool HasFiles
        {
            get { return PostedFiles.Any(); }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (AllowMultiple)
                writer.AddAttribute("multiple", "multiple");
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>
    /// Html5TextBox: Mono renders a TextBox whose TextMode is one of the HTML5 modes (Date, Number, Email, ...)
    /// as an input with neither type nor value, so a date or number set by the code never shows. This
    /// TextBox renders those modes as the input type they name, with the value. Markup declares it as
    /// <stub:Html5TextBox TextMode="Date" ...> (the designer field stays a TextBox).
    /// </summary>
    public class Html5TextBox : System.Web.UI.WebControls.TextBox
    {
        protected override void Render(HtmlTextWriter writer)
        {
            System.Web.UI.WebControls.TextBoxMode mode = TextMode;
            string type = InputType(mode);
            if (type == null)
            {
                base.Render(writer);
                return;
            }
            TextMode = System.Web.UI.WebControls.TextBoxMode.SingleLine;
            var html = new StringWriter();
            base.Render(new HtmlTextWriter(html));
            TextMode = mode;
            writer.Write(html.ToString().Replace("type=\"text\"", "type=\"" + type + "\""));
        }

        private static string InputType(System.Web.UI.WebControls.TextBoxMode mode)
        {
            switch (mode.ToString())
            {
                case "Date": return "date";
                case "DateTimeLocal": return "datetime-local";
                case "Email": return "email";
                case "Month": return "month";
                case "Number": return "number";
                case "Phone": return "tel";
                case "Time": return "time";
                case "Url": return "url";
                case "Week": return "week";
                default: return null;
            }
        }
    }

    /// <summary>
    /// DisabledDropDownList: Mono renders a DropDownList whose Enabled is false with the class aspNetDisabled
    /// but without the disabled attribute, so the browser lets the user change it and posts the change. This
    /// DropDownList renders the disabled attribute too and, as ASP.NET does, ignores posted data while it is
    /// disabled, so it keeps its server-side value. Web.config's tagMapping maps every asp:DropDownList to it.
    /// </summary>
    public class DisabledDropDownList : System.Web.UI.WebControls.DropDownList
    {
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!IsEnabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            base.AddAttributesToRender(writer);
        }

        protected override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            return IsEnabled && base.LoadPostData(postDataKey, postCollection);
        }
    }
}
