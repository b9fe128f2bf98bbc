/*
 * Gives each test its own temporary copy of stubs/site. The stubs folder is found by walking up
 * from the test binaries to the folder that holds the solution file.
 */
using System;
using System.IO;
using System.Linq;

namespace Welvemex.TranslationManager.Tests
{
    /// <summary>A fresh copy of the site folder in stubs/, for one test.</summary>
    public static class SiteFolder
    {
        public static string Copy()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Each pass moves one level up; the trailing '/' is trimmed first so GetDirectoryName
            // does not just drop the slash.
            while (!File.Exists(Path.Combine(root, "Welvemex.TranslationManager.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));

            var from = Path.Combine(root, "stubs", "site");
            var to = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // .sqlite files are skipped, so no database file from stubs is copied into the test
            // folder.
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".sqlite")))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return to;
        }
    }
}
