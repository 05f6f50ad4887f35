using System.Windows;
using System.Windows.Controls;

namespace BrareMex.App.Views.Fragments
{
    /// <summary>The minimize and close buttons of the login and main windows; close hides to the tray.</summary>
    public partial class ControlPanel : UserControl
    {
        public ControlPanel()
        {
            InitializeComponent();
        }

        private void MiniMizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Acts on Application.Current.MainWindow, which may not be this instance.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow?.Hide();
        }
    }
}
