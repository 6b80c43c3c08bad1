/*
 * Edits the download settings in settings.xml in the program folder; without that file it starts
 * from the recommended settings. Saving closes the window with DialogResult true.
 */
using System;
using System.IO;
using System.Windows;

namespace DalviZo
{
    internal partial class SettingsWindow : Window
    {
        private readonly string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'), "settings.xml");

        public RelayCommand DefaultsCommand { get; }
        public RelayCommand SaveCommand { get; }
        public RelayCommand CancelCommand { get; }

        public SettingsWindow()
        {
            InitializeComponent();
            DefaultsCommand = new RelayCommand(() => Fill(RsyncSettings.NewDefault(ModuleBox.Text, UserBox.Text, PasswordBox.Password)));
            SaveCommand = new RelayCommand(() =>
            {
                new RsyncSettings
                {
                    Server = ServerBox.Text,
                    Module = ModuleBox.Text,
                    User = UserBox.Text,
                    Password = PasswordBox.Password,
                    BaseParams = BaseParamsBox.Text,
                    AppParams = AppParamsBox.Text,
                    ExtraParams = ExtraParamsBox.Text,
                    Icacls = IcaclsBox.IsChecked == true
                }.Save(file);
                DialogResult = true;
            });
            CancelCommand = new RelayCommand(Close);
            DataContext = this;
            // Load vraća null kad datoteka nema sekciju rsync.
            Fill((File.Exists(file) ? RsyncSettings.Load(file) : null) ?? RsyncSettings.NewDefault("", "", ""));
        }

        private void Fill(RsyncSettings s)
        {
            ServerBox.Text = s.Server;
            ModuleBox.Text = s.Module;
            UserBox.Text = s.User;
            PasswordBox.Password = s.Password;
            BaseParamsBox.Text = s.BaseParams;
            AppParamsBox.Text = s.AppParams;
            ExtraParamsBox.Text = s.ExtraParams;
            IcaclsBox.IsChecked = s.Icacls;
        }
    }
}
