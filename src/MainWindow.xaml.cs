/*
 * The menu window: loads efu.xml and settings.xml from the program folder, shows the selected
 * company's applications as cards under a navigation list with a search box, starts a card on
 * click and downloads a missing one with rsync. "Nedavno" lives in memory only, newest first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace DalviZo
{
    internal partial class MainWindow : Window
    {
        private readonly string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        private readonly List<AppEntry> recent = new List<AppEntry>();
        private List<Company> companies;
        private RsyncSettings settings;
        /// <summary>Set while a download runs; only one runs at a time.</summary>
        private CancellationTokenSource download;

        public RelayCommand SupportCommand { get; }
        public RelayCommand SettingsCommand { get; }
        public RelayCommand CancelCommand { get; }

        public MainWindow()
        {
            InitializeComponent();
            SupportCommand = new RelayCommand(() => Open(CompanyApps().First(a => a.IsSupport)));
            SettingsCommand = new RelayCommand(() =>
            {
                if (new SettingsWindow { Owner = this }.ShowDialog() == true) { LoadSettings(); CardList.Items.Refresh(); }
            });
            CancelCommand = new RelayCommand(() => download?.Cancel());
            DataContext = this;
        }

        private Company SelectedCompany { get { return CompanyBox.SelectedItem as Company; } }

        private IEnumerable<AppEntry> CompanyApps() { return SelectedCompany.Groups.SelectMany(g => g.Apps); }

        private List<AppEntry> RecentApps() { return recent.Where(CompanyApps().Contains).ToList(); }

        // Greške učitavanja idu do App.OnUnhandled.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            companies = MenuConfig.Load(Path.Combine(baseDir, "efu.xml"), baseDir);
            LoadSettings();
            CompanyBox.ItemsSource = companies;
            CompanyBox.SelectedIndex = 0;
        }

        private void LoadSettings()
        {
            string file = Path.Combine(baseDir, "settings.xml");
            settings = File.Exists(file) ? RsyncSettings.Load(file) : null;
            foreach (AppEntry a in companies.SelectMany(c => c.Groups).SelectMany(g => g.Apps)) Describe(a);
        }

        /// <summary>Drugi red kartice i oznaka preuzimanja.</summary>
        private void Describe(AppEntry a)
        {
            a.Subtitle = a.Installed ? a.InstalledInfo : "Nije instalirano";
            a.ShowDownloadBadge = !a.Installed && a.TopFolder != null && settings != null;
        }

        private void OnCompanyChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedCompany == null) return;
            var nav = new List<NavItem>
            {
                new NavItem { Key = NavItem.All, Label = "Sve aplikacije", Glyph = "\uE71D", Count = CompanyApps().Count() },
                new NavItem { Key = NavItem.Recent, Label = "Nedavno", Glyph = "\uE823", Count = RecentApps().Count }
            };
            nav.AddRange(SelectedCompany.Groups.Select(g => new NavItem
            {
                Key = g.Name,
                Label = g.Name,
                Glyph = AppVisuals.Pick(g.Name, null, false).Glyph,
                Count = g.Apps.Count
            }));
            NavList.ItemsSource = nav;
            NavList.SelectedIndex = 0;
            SupportButton.Visibility = CompanyApps().Any(a => a.IsSupport) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnNavChanged(object sender, RoutedEventArgs e) { ShowCards(); }

        private void OnSearchChanged(object sender, RoutedEventArgs e) { ShowCards(); }

        private void ShowCards()
        {
            var nav = NavList.SelectedItem as NavItem;
            if (nav == null) return;
            IEnumerable<AppEntry> apps = nav.Key == NavItem.All ? CompanyApps()
                : nav.Key == NavItem.Recent ? RecentApps()
                : SelectedCompany.Groups.First(g => g.Name == nav.Key).Apps;
            string search = Text.Fold(SearchBox.Text);
            CardList.ItemsSource = apps.Where(a => a.SearchKey.Contains(search)).ToList();
        }

        private void OnCardClick(object sender, RoutedEventArgs e) { Open((AppEntry)((FrameworkElement)sender).DataContext); }

        private void Open(AppEntry a)
        {
            if (!a.Installed)
            {
                if (a.ShowDownloadBadge) Download(a);
                else MessageBox.Show("Aplikacija nije instalirana:\n" + a.FullPath, "Dalvizo", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                ProcessStartInfo psi;
                if (!a.IsExecutable) psi = new ProcessStartInfo(a.FullPath) { UseShellExecute = true };
                else
                {
                    // Aplikacije bez vlastite prijave dobivaju udl firme.
                    string args = a.Parameters;
                    if (!a.HasOwnLogin && !string.IsNullOrEmpty(SelectedCompany.Udl)) args += " \"" + SelectedCompany.Udl + "\"";
                    psi = new ProcessStartInfo(a.FullPath, args) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(a.FullPath) };
                }
                Process.Start(psi);
                Log.Write("Pokrenuto: " + a.FullPath + " " + psi.Arguments);
            }
            catch (Exception ex)
            {
                Log.Write("Pokretanje " + a.FullPath + " nije uspjelo: " + ex.Message);
                MessageBox.Show("Pokretanje nije uspjelo:\n" + a.FullPath + "\n\n" + ex.Message, "Dalvizo", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            recent.Remove(a);
            recent.Insert(0, a);
            ((List<NavItem>)NavList.ItemsSource).First(n => n.Key == NavItem.Recent).Count = RecentApps().Count;
            NavList.Items.Refresh();
            ShowCards();
        }

        private async void Download(AppEntry a)
        {
            if (download != null) return;
            download = new CancellationTokenSource();
            DownloadBar.IsIndeterminate = true;
            DownloadText.Text = a.Name;
            DownloadStrip.Visibility = Visibility.Visible;
            var progress = new Progress<RsyncProgress>(p =>
            {
                DownloadBar.IsIndeterminate = p.Percent == null;
                DownloadBar.Value = p.Percent ?? 0;
                DownloadText.Text = p.Detail;
            });
            SyncResult r = await Rsync.SyncAsync(settings, a.TopFolder, Path.Combine(Path.GetDirectoryName(baseDir), a.TopFolder),
                progress, download.Token);
            download = null;
            DownloadStrip.Visibility = Visibility.Collapsed;
            a.RefreshState();
            Describe(a);
            CardList.Items.Refresh();
            string text = r.Success ? "Preuzeto" : r.Cancelled ? "Preuzimanje prekinuto" : r.Message;
            Log.Write("Preuzimanje " + a.TopFolder + ": " + text);
            MessageBox.Show(a.Name + ": " + text, "Dalvizo", MessageBoxButton.OK, r.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }
    }
}
