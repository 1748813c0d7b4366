using System.Windows;

namespace Norbezo.UiElements
{
    /// <summary>
    /// The message box of the maker's tools
    /// </summary>
    public static class DymMessageBox
    {
        /// <summary>
        /// Shows the text and returns the user's answer
        /// </summary>
        public static MessageBoxResult Show(string text, string title, MessageBoxButton buttons)
        {
            return MessageBox.Show(text, title, buttons);
        }
    }
}
