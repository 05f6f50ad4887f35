using System.Windows;
using System.Windows.Controls;
using BrareMex.App.Views;

namespace BrareMex.App.Navigation
{
    public static class PageFactory
    {
        public static UserControl CreateServiceEntry() => new ServiceView();

        public static void CreateMainWindow() => Open(new MainWindow { Title = "Main" });

        public static void CreateLoginWindow() => Open(new LoginWindow { Title = "Login" });

        /// <summary>
        /// The new window becomes Application.Current.MainWindow, and the one it replaces closes.
        /// The titles are those App.ActivateExistingInstance looks for.
        /// </summary>
        private static void Open(Window window)
        {
            var previous = Application.Current.MainWindow;
            Application.Current.MainWindow = window;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Show();
            window.Activate();
            previous?.Close();
        }
    }
}
