using System.ComponentModel;
using System.Windows;
using Manager.Core.ViewModels;

namespace Manager
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing the window hides it, as its exit command does
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            ManagerViewModel.Instance.ExitCommand?.Execute(null);
        }

        /// <summary>
        /// Opening a tool's options closes the other tools' options
        /// </summary>
        private void OnToolExpanded(object sender, RoutedEventArgs e)
        {
            ManagerViewModel.Instance.CloseToolsExcept((SoftwareViewModel)((FrameworkElement)sender).DataContext);
        }
    }
}
