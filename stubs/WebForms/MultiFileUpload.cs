// Stand-in (not Microsoft's code): the multi-file members that ASP.NET 4.5 added to FileUpload (AllowMultiple,
// HasFiles, PostedFiles) and that Mono's System.Web does not have, so code calling them on a plain FileUpload
// fails under Mono with MissingMethodException. A page whose code uses them declares this control instead
// (designer field of this type; markup <stub:MultiFileUpload> after
// <%@ Register TagPrefix="stub" Namespace="ElreDor.Stubs" Assembly="ElreDor" %>).
using System.Collections.Generic;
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
}
