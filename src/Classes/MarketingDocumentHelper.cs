/*
 * Builds disk paths under the "Marketing" app-setting root, and slash-separated paths for storing
 * in the database. Disk paths start from that root and append parts with Path.Combine. Database
 * paths are a normalized root folder name followed by the joined parts, and
 * NormalizeDbRelativePath strips that root back off. Blank parts are skipped throughout.
 */
using System;
using System.IO;
using System.Web;

namespace ElreDor.Classes
{
    public static class MarketingDocumentHelper
    {
        public static string GetPhysicalRootPath()
        {
            string configuredPath = System.Configuration.ConfigurationManager.AppSettings["Marketing"];

            if (string.IsNullOrWhiteSpace(configuredPath))
            {
                throw new InvalidOperationException("Marketing path is not configured.");
            }

            // Trailing separators are removed, so "D:\Docs\" becomes "D:\Docs".
            return configuredPath.TrimEnd('\\', '/');
        }

        public static string CombinePhysicalPath(params string[] parts)
        {
            string current = GetPhysicalRootPath();

            if (parts == null)
            {
                return current;
            }

            foreach (string part in parts)
            {
                if (string.IsNullOrWhiteSpace(part))
                {
                    continue;
                }

                // Leading separators are stripped because Path.Combine returns a rooted second
                // argument such as "\a" on its own, which would drop the root.
                current = Path.Combine(current, part.TrimStart('\\', '/'));
            }

            return current;
        }

        public static string NormalizeDbRelativePath(string path, string rootFolderName)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            string normalized = path.Replace("\\", "/").Trim();
            string rootToken = NormalizeRootToken(rootFolderName);

            if (string.IsNullOrWhiteSpace(rootToken))
            {
                return normalized.Trim('/');
            }

            // Matches the first occurrence, ignoring case, and keeps only what follows it; for
            // example "x/Marketing/a/b.pdf" with root "Marketing" gives "/a/b.pdf", then
            // "a/b.pdf".
            int index = normalized.IndexOf(rootToken, StringComparison.OrdinalIgnoreCase);

            if (index >= 0)
            {
                normalized = normalized.Substring(index + rootToken.Length);
            }

            return normalized.Trim('/');
        }

        public static string BuildDbPath(string rootFolderName, params string[] parts)
        {
            string combined = BuildRelativePath(parts);
            if (string.IsNullOrWhiteSpace(combined))
            {
                // For example, BuildDbPath("Docs", "\a\", "b") gives "Docs/a/b", and with no
                // usable parts it gives just "Docs".
                return NormalizeRootToken(rootFolderName);
            }

            return NormalizeRootToken(rootFolderName) + "/" + combined;
        }

        public static string BuildRelativePath(params string[] parts)
        {
            if (parts == null || parts.Length == 0)
            {
                return string.Empty;
            }

            var cleanedParts = Array.FindAll(parts, part => !string.IsNullOrWhiteSpace(part));
            for (int i = 0; i < cleanedParts.Length; i++)
            {
                // Whitespace is trimmed before slashes, so " /a/ " becomes "a".
                cleanedParts[i] = cleanedParts[i].Replace("\\", "/").Trim().Trim('/');
            }

            return string.Join("/", cleanedParts);
        }

        private static string NormalizeRootToken(string rootFolderName)
        {
            if (string.IsNullOrWhiteSpace(rootFolderName))
            {
                return string.Empty;
            }

            return rootFolderName.Replace("\\", "/").Trim().Trim('/');
        }
    }
}
