using System.Windows;

namespace BrareMex.App.Views
{
    /// <summary>The tray icon's right-click menu: open the main window, or exit.</summary>
    public partial class TrayMenu : Window
    {
        /// <summary>Whether the menu shows; App's right-click toggles it.</summary>
        public bool _isTrayMenuOpen;

        public TrayMenu()
        {
            InitializeComponent();
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            CloseMenu();
            ((App)Application.Current).ShowMainWindow();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            CloseMenu();
            ((App)Application.Current).ExitApp();
        }

        private void CloseMenu()
        {
            Hide();
            _isTrayMenuOpen = false;
        }
    }
}
