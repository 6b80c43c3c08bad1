/*
 * Decides startup: if SelfInstall.ShouldMigrate yields a target, Migrate runs with the launch
 * arguments and the app exits without a window; otherwise CleanupAfterUpdate runs, then MainWindow
 * opens.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace DalviZo
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string target;
            // The trailing backslash is trimmed, so "C:\App\" is passed as "C:\App".
            if (SelfInstall.ShouldMigrate(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'), e.Args, out target))
            {
                // Only the explicit Shutdown call below can end the application while Migrate
                // runs.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                SelfInstall.Migrate(target, e.Args);
                Shutdown();
                return;
            }
            SelfInstall.CleanupAfterUpdate();
            new MainWindow().Show();
        }

        private void OnUnhandled(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Write("NEOČEKIVANA GREŠKA: " + e.Exception?.ToString());
            MessageBox.Show("Došlo je do neočekivane greške:\n\n" + e.Exception.Message,
                "Dalvizo", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking it handled keeps the application running instead of terminating.
            e.Handled = true;
        }
    }
}
