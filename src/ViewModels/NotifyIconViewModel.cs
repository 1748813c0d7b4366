using System.Windows;
using System.Windows.Input;
using Norbezo.Statistics;
using Norbezo.ViewModels;
using Manager.Core.Helpers;
using Prism.Commands;

namespace Manager.Core.ViewModels
{
    /// <summary>
    /// Linked to the icon of the manager
    /// </summary>
    public class NotifyIconViewModel : BaseViewModel
    {
        /// <summary>
        /// Command to show the window
        /// </summary>
        public ICommand ShowCommand { get; set; }

        /// <summary>
        /// Command to hide the window
        /// </summary>
        public ICommand HideCommand { get; set; }

        /// <summary>
        /// Command to exit the app
        /// </summary>
        public ICommand ExitCommand { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public NotifyIconViewModel()
        {
            ExitCommand = new DelegateCommand(OnExitApplication);
            HideCommand = new DelegateCommand(OnHideWindow);
            ShowCommand = new DelegateCommand(OnShowWindow);
        }

        /// <summary>
        /// Called on user click: show the window
        /// </summary>
        private void OnShowWindow()
        {
            ManagerViewModel.Instance.ManagerVisible = true;
            // Show alone does not restore a minimized window, so the state is set back to Normal
            // as well.
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.WindowState = WindowState.Normal;
            StatisticHelper.WriteStatistic(StatisticsName.WindowOpened, "WindowOpened");
        }

        /// <summary>
        /// Called on user click: hide the window
        /// </summary>
        private void OnHideWindow()
        {
            // Hiding keeps the process and the tray icon alive. Only the exit command below ends
            // the application.
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.Hide();
            ManagerViewModel.Instance.ManagerVisible = false;
        }

        /// <summary>
        /// Called on user click: exit the app
        /// </summary>
        private void OnExitApplication()
        {
            // Shutting down ends the whole application. The window's own exit command only hides
            // the window.
            Application.Current.Shutdown();
        }
    }
}
