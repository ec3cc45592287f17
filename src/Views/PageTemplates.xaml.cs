using System.Windows;
using System.Windows.Controls;

namespace Jalrovik.CSharp.Common.Views
{
    public partial class PageTemplates : ResourceDictionary
    {
        public PageTemplates()
        {
            InitializeComponent();
        }

        // A PasswordBox does not bind: hand its text to the page's Password property.
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            box.DataContext.GetType().GetProperty("Password").SetValue(box.DataContext, box.Password);
        }
    }
}
