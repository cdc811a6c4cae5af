// Stand-in for the program's plugin installer. Called as
// PluginInstaller.exe /Open "<package>" /Silent, it unpacks a plugin package (a zip of the
// plugin's files, named .imp, or .imp.pending for a downloaded update) into its own folder under
// %APPDATA%\DorbeZa2\plugins, replacing older files. Exit code 0 on success; otherwise 1, with
// the reason on standard error.
using System;
using System.IO;
using System.IO.Compression;

namespace PluginInstaller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int open = Array.FindIndex(args, a => a.Equals("/Open", StringComparison.OrdinalIgnoreCase));
            if (open < 0 || open + 1 >= args.Length)
            {
                Console.Error.WriteLine("Usage: PluginInstaller /Open \"<package>\" [/Silent]");
                return 1;
            }
            string package = args[open + 1];
            try
            {
                string name = Path.GetFileName(package);
                int end = name.IndexOf(".imp", StringComparison.OrdinalIgnoreCase);
                if (end > 0)
                    name = name.Substring(0, end);
                string target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorbeZa2", "plugins", name);
                using (ZipArchive zip = ZipFile.OpenRead(package))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string path = Path.Combine(target, entry.FullName);
                        if (entry.Name.Length == 0)
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Failed to install " + package + ": " + e.Message);
                return 1;
            }
        }
    }
}
