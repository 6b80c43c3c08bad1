/*
 * Holds one menu application as card data: the menu loader sets its paths and flags, RefreshState
 * reads its installed state from disk, and AppVisuals derives its visuals once from name and path.
 * Each Visibility property mirrors a plain value, so bindings need no converters. Name matching
 * uses Text.Fold, so case and Croatian diacritics do not matter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DalviZo
{
    public sealed class AppEntry
    {
        /// <summary>
        /// Cached result of AppVisuals.Pick, filled on first use by the Look property.
        /// </summary>
        private AppVisuals.Look look;
        public string Name { get; set; }
        public string RawPath { get; set; }
        public string Parameters { get; set; }
        public string GroupName { get; set; }
        public string FullPath { get; set; }
        public string TopFolder { get; set; }
        public bool IsUrl { get; set; }

        public bool IsSupport
        {
            get { return !IsUrl && Text.Fold(RawPath ?? "").Contains("teamviewer"); }
        }

        /// <summary>ERP/Analitika same traže prijavu — ostale aplikacije čitaju udl </summary>
        public bool HasOwnLogin
        {
            get
            {
                if (IsUrl) return false;
                // Tests only the file name and prefers the resolved path; for example
                // C:\Apps\ERP_Plus.exe folds to erp_plus.exe and counts.
                string file = Text.Fold(Path.GetFileName(FullPath ?? RawPath ?? ""));
                return file.StartsWith("erp") || file.StartsWith("analiz");
            }
        }

        public bool IsExecutable
        {
            // The extension check ignores case, so Run.EXE counts; a missing FullPath gives an
            // empty extension and false.
            get { return !IsUrl && new[] { ".exe", ".bat", ".cmd" }.Contains(Path.GetExtension(FullPath ?? "").ToLowerInvariant()); }
        }

        public bool Installed { get; private set; }

        public ImageSource Icon { get; private set; }
        public string Initial { get { return string.IsNullOrEmpty(Name) ? "?" : Name.Substring(0, 1).ToUpperInvariant(); } }
        public Visibility IconVisibility { get { return Icon != null ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility FallbackVisibility { get { return Icon == null ? Visibility.Visible : Visibility.Collapsed; } }

        // Odluku o ilustraciji donosi ime i put, pa vrijedi za svaku firmu isto — računa se jednom.
        private AppVisuals.Look Look { get { return look ?? (look = AppVisuals.Pick(Name, RawPath, IsUrl)); } }

        /// <summary>Glif iz Segoe MDL2 Assets ili prazno.</summary>
        public string Glyph { get { return Look.Glyph; } }

        /// <summary>Glif, ili slovo kad nema glifa; prazno kad postoji oblik.</summary>
        public string FallbackText { get { return Look.Shape != null ? "" : (string.IsNullOrEmpty(Look.Glyph) ? Initial : Look.Glyph); } }

        /// <summary>Ručno nacrtan oblik za aplikacije koje nemaju glif u fontu (Cjepiva…).</summary>
        public Geometry FallbackShape { get { return Look.Shape; } }
        public Visibility FallbackShapeVisibility { get { return Look.Shape != null ? Visibility.Visible : Visibility.Collapsed; } }

        /// <summary>
        /// Pairs with FallbackSize: an initial uses the text font at 22, and a glyph uses the
        /// symbol font at 24.
        /// </summary>
        public FontFamily FallbackFont { get { return string.IsNullOrEmpty(Look.Glyph) ? AppVisuals.TextFont : AppVisuals.GlyphFont; } }

        public double FallbackSize { get { return string.IsNullOrEmpty(Look.Glyph) ? 22 : 24; } }

        public Brush FallbackForeground { get { return Look.Foreground; } }
        public Brush FallbackBackground { get { return Look.Background; } }

        /// <summary>Drugi red kartice.</summary>
        public string Subtitle { get; set; }
        public Visibility SubtitleVisibility
        {
            get { return string.IsNullOrEmpty(Subtitle) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public bool ShowDownloadBadge { get; set; }
        public Visibility DownloadBadgeVisibility
        {
            get { return ShowDownloadBadge ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// The full path, followed by the parameters after a single space when there are any.
        /// </summary>
        public string Tooltip { get { return FullPath + (string.IsNullOrEmpty(Parameters) ? "" : " " + Parameters); } }
        public string InstalledInfo { get; private set; }

        /// <summary>
        /// Recomputes Installed and InstalledInfo, which only this method assigns, so call it again
        /// after FullPath or IsUrl change.
        /// </summary>
        public void RefreshState()
        {
            InstalledInfo = "";
            // A URL counts as installed, gets a fixed label and skips the file check.
            if (IsUrl) { Installed = true; Icon = null; InstalledInfo = "Web stranica"; return; }
            Installed = File.Exists(FullPath);
            Icon = null;
            // A missing file leaves InstalledInfo empty and the card marked as not installed.
            if (!Installed) return;
            // Any failure while reading version data or the timestamp leaves InstalledInfo empty
            // while Installed stays true.
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(FullPath);
                // Takes the product version, else the file version, and cuts it at the first space
                // or plus; for example "2.4.1+build7" gives "2.4.1".
                string v = (info.ProductVersion ?? info.FileVersion ?? "").Split(new[] { ' ', '+' })[0].Trim();
                // An empty or all-zero version falls back to the file's last write time, shown as
                // day.month.year. with a trailing dot.
                InstalledInfo = v.Length > 0 && v != "0.0.0.0"
                    ? "Verzija " + v
                    : "Ažurirano " + File.GetLastWriteTime(FullPath).ToString("d.M.yyyy.");
            }
            catch { }
        }

        /// <summary>Normalizirano ime za pretragu.</summary>
        internal string SearchKey { get { return Text.Fold(Name + " " + GroupName); } }
    }
}
