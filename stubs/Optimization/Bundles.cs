// Stand-in for System.Web.Optimization (not served by NuGet): bundles are lists of files, and
// Scripts.Render writes one script tag per file of the bundle that exists (no minifying, no joining).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath) { Path = virtualPath; }
        public string Path { get; }
        internal List<string> Files { get; } = new List<string>();

        public Bundle Include(params string[] virtualPaths)
        {
            Files.AddRange(virtualPaths);
            return this;
        }

        internal IEnumerable<string> ExistingFiles()
        {
            foreach (string file in Files)
            {
                // Only '*' counts as a wildcard here; the real library also expands a {version}
                // token, which this stub treats as part of a literal file name, so that file is
                // never found.
                int star = file.IndexOf('*');
                if (star < 0)
                {
                    if (HostingEnvironment.VirtualPathProvider.FileExists(file)) yield return file;
                    continue;
                }
                string dir = VirtualPathUtility.GetDirectory(file);
                string prefix = VirtualPathUtility.GetFileName(file.Substring(0, star));
                if (!HostingEnvironment.VirtualPathProvider.DirectoryExists(dir)) continue;
                foreach (VirtualFile f in HostingEnvironment.VirtualPathProvider.GetDirectory(dir).Files.Cast<VirtualFile>().OrderBy(f => f.Name))
                    if (f.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) yield return dir + f.Name;
            }
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
        public Bundle GetBundleFor(string virtualPath) =>
            this.FirstOrDefault(b => string.Equals(b.Path, virtualPath, StringComparison.OrdinalIgnoreCase));
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            var html = new StringBuilder();
            foreach (string path in paths)
            {
                Bundle bundle = BundleTable.Bundles.GetBundleFor(path);
                IEnumerable<string> files = bundle != null ? bundle.ExistingFiles() : new[] { path };
                foreach (string file in files)
                    html.AppendLine("<script src=\"" + HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(file)) + "\"></script>");
            }
            return new HtmlString(html.ToString());
        }
    }
}
