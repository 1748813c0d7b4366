/*
 * Starts the Manager by initializing the shared ManagerViewModel, creating the tray icon and
 * showing the main window bound to that view model. On exit it records an exit statistic, clears
 * the view model, then disposes the statistics, log and tray objects.
 */
using System.Windows;
using H.NotifyIcon;
using Manager.Core.Helpers;
using Manager.Core.ViewModels;
using Norbezo.Statistics;

namespace Manager
{
    /// <summary>
    /// The Manager: its window and its tray icon. It ends only from the tray.
    /// </summary>
    public partial class App : Application
    {
        private TaskbarIcon _trayIcon;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            ManagerViewModel.Instance.Initialize();
            ManagerViewModel.Instance.ManagerVisible = true;
            _trayIcon = (TaskbarIcon)FindResource("TrayIcon");
            // The icon comes from the application resources, not from a window, so it is created
            // explicitly.
            _trayIcon.ForceCreate();
            MainWindow = new MainWindow { DataContext = ManagerViewModel.Instance };
            MainWindow.Show();
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            StatisticHelper.WriteStatistic(StatisticsName.ManagerExited, "App");
            ManagerViewModel.Instance.Clear();
            StatisticsManager.Dispose();
            LogsManager.Dispose();
            _trayIcon.Dispose();
        }
    }
}
