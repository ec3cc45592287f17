using System.Windows;
using HelperClasses.Properties;

namespace Jalrovik.CSharp.Common.Helpers
{
    /// <summary>
    /// The message boxes of the tool.
    /// </summary>
    public static class MessageDialog
    {
        public static void ShowError(string message)
        {
            MessageBox.Show(message, Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowInfo(string message)
        {
            MessageBox.Show(message, Resources.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>Asks whether to leave the tool; true on yes.</summary>
        public static bool ShowExitDialog()
        {
            return MessageBox.Show(Resources.INFO_EXIT_CONFIRM, Resources.APP_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
