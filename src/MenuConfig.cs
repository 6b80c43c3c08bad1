/*
 * Builds the company list from the XML menu by walking company, group and application elements in
 * document order. Relative paths resolve against baseDir, and each entry's top folder is computed
 * against baseDir's parent. A company can copy another company's groups through a template
 * attribute, which must name a company that appears earlier in the file. Repeated companies and
 * applications are dropped and repeated groups are merged, case-insensitively, with the first
 * occurrence winning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;

namespace DalviZo
{
    public static class MenuConfig
    {
        public static List<Company> Load(string file, string baseDir)
        {
            bool sso;
            return Load(file, baseDir, out sso);
        }

        public static List<Company> Load(string file, string baseDir, out bool sso)
        {
            // Parent of baseDir, used only to find each entry's top folder; for example baseDir
            // C:\Apps\Menu gives C:\Apps.
            string parentDir = Path.GetFullPath(Path.Combine(baseDir, ".."));
            XDocument doc = Xml.LoadTolerant(file);   // encoding, UTF-8 BOM i <?xml ...?> deklaracija
            List<Company> companies = new List<Company>();
            // Ljuska živi unutar Syrovia ID launchera: <sso/> u korijenu efu.xml.
            sso = doc.Root.Elements().Any(e => e.Name.LocalName.Equals("sso", StringComparison.OrdinalIgnoreCase));
            foreach (XElement comp in doc.Root.Elements("company"))
            {
                string name = V(comp, "firma");
                if (name.Length == 0) continue;
                // A repeated company name is skipped entirely, so the first definition wins.
                if (companies.Any(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase))) continue;
                // visible is true unless the attribute reads false, 0, no or n in any case.
                Company c = new Company { Name = name, Visible = !IsFalse((string)comp.Attribute("visible")) };
                // template="..." nasljeđuje sve aplikacije te firme (kad se mijenja, mijenja se na jednom mjestu)
                string template = ((string)comp.Attribute("template") ?? "").Trim();
                if (template.Length > 0)
                {
                    // The template must already be loaded, so it has to come earlier in the file;
                    // otherwise loading stops with InvalidDataException.
                    Company baza = companies.FirstOrDefault(x => x.Name.Equals(template, StringComparison.OrdinalIgnoreCase))
                        ?? throw new InvalidDataException("Firma „" + name + "” koristi kao predložak nepostojeću firmu „" + template + "”.");
                    c.Udl = baza.Udl;
                    // The group lists are copied, but the AppEntry objects inside them are shared
                    // with the template company.
                    foreach (AppGroup g in baza.Groups)
                        c.Groups.Add(new AppGroup { Name = g.Name, Apps = new List<AppEntry>(g.Apps) });
                }
                string udl = V(comp, "udl");
                // A company's own udl overrides the inherited one; an empty udl keeps the
                // inherited value.
                if (udl.Length > 0) c.Udl = udl;
                foreach (XElement grp in comp.Elements("group"))
                {
                    string gname = V(grp, "grupa");
                    if (gname.Length == 0) continue;
                    // Groups merge case-insensitively, so a group also present in the template
                    // receives these apps after the inherited ones.
                    AppGroup g = c.Groups.FirstOrDefault(x => x.Name.Equals(gname, StringComparison.OrdinalIgnoreCase));
                    if (g == null)
                    {
                        g = new AppGroup { Name = gname };
                        c.Groups.Add(g);
                    }
                    foreach (XElement app in grp.Elements("application"))
                    {
                        string raw = V(app, "aplikacija");
                        string appName = V(app, "name");
                        if (raw.Length == 0 || appName.Length == 0) continue;
                        // An app whose name already exists in the group, including an inherited
                        // one, is skipped, so the template's entry wins.
                        if (g.Apps.Any(x => x.Name.Equals(appName, StringComparison.OrdinalIgnoreCase))) continue;
                        // Preuzimanje izbornika nije aplikacija
                        if (IsLauncherEntry(raw, V(app, "parameters"))) continue;
                        bool url = IsUrl(raw);
                        string full = url ? raw : Path.GetFullPath(Path.Combine(baseDir, raw));
                        string remoteDir = (string)app.Element("rsync")?.Element("remotedirectory");
                        g.Apps.Add(new AppEntry
                        {
                            Name = appName,
                            RawPath = raw,
                            Parameters = V(app, "parameters"),
                            GroupName = g.Name,
                            FullPath = full,
                            IsUrl = url,
                            // remotedirectory iz <rsync> ima prednost pred mapom izračunatom iz puta.
                            TopFolder = url ? null
                                : !string.IsNullOrWhiteSpace(remoteDir) ? remoteDir.Trim().Trim('/', '\\')
                                : GetTopFolder(full, parentDir)
                        });
                        // Installed state is read once here, as each entry is created.
                        g.Apps[g.Apps.Count - 1].RefreshState();
                    }
                }
                // Groups left with no usable application are removed.
                c.Groups.RemoveAll(x => x.Apps.Count == 0);
                companies.Add(c);
            }
            // Hidden companies are dropped only here, after every template lookup has been done.
            return companies.Where(x => x.Visible).ToList();
        }

        /// <summary>
        /// Reads a child element's trimmed text, which is empty when the element is missing; a
        /// value wrapped in apostrophes loses them and doubled apostrophes become one, so 'a''b'
        /// gives a'b.
        /// </summary>
        private static string V(XElement e, string child)
        {
            // Apostrofi oko vrijednosti koriste se zbog dvotočke/prijeloma: Smanji: '--clean-start -xc'
            string v = ((string)e.Element(child) ?? "").Trim();
            if (v.Length >= 2 && v[0] == '\'' && v[v.Length - 1] == '\'')
                v = v.Substring(1, v.Length - 2).Replace("''", "'");
            return v;
        }

        /// <summary>
        /// Znak da je <application> zapravo preuzimanje, ne aplikacija:
        /// parametar --ugradi ili izbornik.exe / glavniizbornik.exe.
        /// </summary>
        private static bool IsLauncherEntry(string raw, string parameters)
        {
            if ((parameters ?? "").IndexOf("--ugradi", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            string file = Path.GetFileName(raw).ToLowerInvariant();
            return file == "izbornik.exe" || file == "glavniizbornik.exe";
        }

        private static bool IsFalse(string v) { return v != null && new[] { "false", "0", "no", "n" }.Contains(v.Trim().ToLowerInvariant()); }
        /// <summary>
        /// Matches two or more letters followed by a colon and a slash, such as http:/ or https:/;
        /// a drive letter such as C:/ stays a local path.
        /// </summary>
        private static bool IsUrl(string s) { return Regex.IsMatch(s, @"^[a-z]{2,}:/", RegexOptions.IgnoreCase); }

        /// <summary>Prva mapa ispod nadređene mape, ili null.</summary>
        private static string GetTopFolder(string fullPath, string parentDir)
        {
            // Example: parentDir C:\Apps and fullPath C:\Apps\Erp\bin\erp.exe give Erp; a file
            // directly in C:\Apps, or a path outside it, gives null.
            string prefix = parentDir.TrimEnd('\\') + "\\";
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;
            string rest = fullPath.Substring(prefix.Length);
            int i = rest.IndexOf('\\');
            if (i <= 0) return null;
            return rest.Substring(0, i);
        }
    }
}
