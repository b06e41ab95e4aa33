/*
 * Builds file-system paths and database-style paths for stored official documents under a root
 * folder read from the Documents app setting. Database paths use forward slashes and start with a
 * root folder name. The physical side strips that name back off and joins the rest onto the
 * configured root.
 */
using System;
using System.IO;
using System.Configuration;

namespace ElreDor.Classes
{
    public static class OfficialDocumentHelper
    {
        public static string GetPhysicalRootPath()
        {
            string root = ConfigurationManager.AppSettings["Documents"];
            if (string.IsNullOrWhiteSpace(root))
            {
                throw new InvalidOperationException("Documents path is not configured.");
            }

            // Trailing slashes are removed so that later joins never produce a doubled separator.
            return root.TrimEnd('\\', '/');
        }

        public static string CombinePhysicalPath(params string[] parts)
        {
            string basePath = GetPhysicalRootPath();
            if (parts == null)
            {
                return basePath;
            }

            foreach (string part in parts)
            {
                if (string.IsNullOrWhiteSpace(part))
                {
                    continue;
                }

                // Leading separators are trimmed because Path.Combine discards the base when the
                // second part is rooted. Example: root, "/Letters" and "a.pdf" give
                // root\Letters\a.pdf, and blank parts are skipped.
                basePath = Path.Combine(basePath, part.TrimStart('\\', '/'));
            }

            return basePath;
        }

        public static string CombinePhysicalRootWithDbPath(string dbPath)
        {
            if (string.IsNullOrWhiteSpace(dbPath))
            {
                return GetPhysicalRootPath();
            }

            string relative = NormalizeDbRelativePath(dbPath, "OfficialDocument");
            return Path.Combine(GetPhysicalRootPath(), relative.Replace("/", Path.DirectorySeparatorChar.ToString()));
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

            // Everything up to and including the first case-insensitive occurrence of the root
            // token is cut, even if it sits inside a longer folder name. Example:
            // OfficialDocument\Team\a.pdf with root OfficialDocument becomes Team/a.pdf; with no
            // match the whole path is kept.
            int ix = normalized.IndexOf(rootToken, StringComparison.OrdinalIgnoreCase);
            if (ix >= 0)
            {
                normalized = normalized.Substring(ix + rootToken.Length);
            }

            return normalized.Trim('/');
        }

        public static string BuildDbPath(string rootFolderName, params string[] parts)
        {
            string relative = BuildRelativePath(parts);
            if (string.IsNullOrWhiteSpace(relative))
            {
                return NormalizeRootToken(rootFolderName);
            }

            // Example: ("OfficialDocument", "Team", "a.pdf") gives "OfficialDocument/Team/a.pdf";
            // with no usable parts only the root name is returned.
            return NormalizeRootToken(rootFolderName) + "/" + relative;
        }

        public static string BuildRelativePath(params string[] parts)
        {
            if (parts == null || parts.Length == 0)
            {
                return string.Empty;
            }

            // Blank parts are dropped before joining so that no empty segment or double slash
            // appears.
            string[] cleaned = Array.FindAll(parts, part => !string.IsNullOrWhiteSpace(part));
            for (int i = 0; i < cleaned.Length; i++)
            {
                cleaned[i] = cleaned[i].Replace("\\", "/").Trim().Trim('/');
            }

            return string.Join("/", cleaned);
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
