/*
 * Installs the program into another folder: "--ugradi [folder]" copies the program folder there,
 * renaming files in use to NAME.old, and starts the copy; the next start of a copy deletes the
 * .old files. The default folder is %LOCALAPPDATA%\Dalvizo.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace DalviZo
{
    internal static class SelfInstall
    {
        private const string Flag = "--ugradi";

        private static string BaseDir { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'); } }

        public static bool ShouldMigrate(string baseDir, string[] args, out string target)
        {
            target = null;
            int i = FlagIndex(args, out int length);
            if (i < 0) return false;
            string folder = length == 2 ? args[i + 1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalvizo");
            target = Path.GetFullPath(folder).TrimEnd('\\');
            // Ugradnja u mapu iz koje se već radi nema smisla.
            return !target.Equals(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        public static void Migrate(string target, string[] args)
        {
            try
            {
                CopyFolder(BaseDir, target);
                string exe = Path.Combine(target, Path.GetFileName(Assembly.GetEntryAssembly().Location));
                // The copy starts without the flag and its folder, so it opens the menu.
                int i = FlagIndex(args, out int length);
                string rest = string.Join(" ", args.Where((a, k) => k < i || k >= i + length).Select(a => "\"" + a + "\""));
                Process.Start(new ProcessStartInfo(exe, rest) { WorkingDirectory = target, UseShellExecute = false });
                Log.Write("Ugrađeno u " + target + ", pokrenuto " + exe + " " + rest);
            }
            catch (Exception ex)
            {
                Log.Write("Ugradnja u " + target + " nije uspjela: " + ex);
                MessageBox.Show("Ugradnja u " + target + " nije uspjela:\n\n" + ex.Message,
                    "Dalvizo", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>Briše *.old datoteke koje je ostavila ugradnja; što se ne da obrisati ostaje.</summary>
        public static void CleanupAfterUpdate()
        {
            try
            {
                foreach (string f in Directory.GetFiles(BaseDir, "*.old"))
                    try { File.Delete(f); } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Index of --ugradi in any case, or -1; length is 2 when a folder (an argument not starting
        /// with --) follows it, else 1.
        /// </summary>
        private static int FlagIndex(string[] args, out int length)
        {
            int i = Array.FindIndex(args, a => a.Equals(Flag, StringComparison.OrdinalIgnoreCase));
            length = i >= 0 && i + 1 < args.Length && !args[i + 1].StartsWith("--") ? 2 : 1;
            return i;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
            {
                string dest = Path.Combine(to, Path.GetFileName(f));
                if (File.Exists(dest))
                {
                    // Datoteka u upotrebi ne može se prepisati, ali se može preimenovati.
                    if (File.Exists(dest + ".old")) File.Delete(dest + ".old");
                    File.Move(dest, dest + ".old");
                }
                File.Copy(f, dest);
            }
            foreach (string d in Directory.GetDirectories(from))
                CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }
}
