using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace ElreDor.Classes
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Relative paths that do not start with Document are placed under it, so "a\b.pdf" maps to
        /// "~/Document/a/b.pdf". inputPath must not be null, and a missing file is ignored. The
        /// \\?\ prefix lets .NET Framework file calls go past the 260-character path limit, and it
        /// needs the absolute path that MapPath returns.
        /// </summary>
        public static void DeleteFileSafe(string inputPath)
        {
            // Ensure path is inside Document
            if (!inputPath.StartsWith("Document", StringComparison.OrdinalIgnoreCase))
            {
                inputPath = Path.Combine("Document", inputPath);
            }

            // Build a Web path (always relative to website root)
            string relativeWebPath = "~/" + inputPath
                .Replace("\\", "/")
                .TrimStart('/');

            // Convert Web path → Physical path
            string physicalPath = HostingEnvironment.MapPath(relativeWebPath);

            // Apply long path prefix
            if (Path.DirectorySeparatorChar == '\\') physicalPath = @"\\?\" + physicalPath;

            // Delete file only
            if (File.Exists(physicalPath))
            {
                File.Delete(physicalPath);
            }
        }

        /// <summary>
        /// Follows the same steps as DeleteFileSafe, with relative input placed under Marketing.
        /// Example: "x.pdf" maps to "~/Marketing/x.pdf".
        /// </summary>
        public static void DeleteFileSafeMarketingDoc(string inputPath)
        {
            // Ensure path is inside Marketing
            if (!inputPath.StartsWith("\"MarketingDocument", StringComparison.OrdinalIgnoreCase))
            {
                inputPath = Path.Combine("Marketing", inputPath);
            }

            // Build a Web path (always relative to website root)
            string relativeWebPath = "~/" + inputPath
               .Replace("\\", "/")
               .TrimStart('/');

            // Convert Web path → Physical path
            string physicalPath = HostingEnvironment.MapPath(relativeWebPath);

            // Apply long path prefix
            if (Path.DirectorySeparatorChar == '\\') physicalPath = @"\\?\" + physicalPath;

            // Delete file only
            if (File.Exists(physicalPath))
            {
                File.Delete(physicalPath);
            }
        }
    }
}
