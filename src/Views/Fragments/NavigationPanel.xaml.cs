/*
 * Switches the hosting main window's page between a fresh service list and the notices.
 */
using System.Windows;
using System.Windows.Controls;
using BrareMex.App.Navigation;

namespace BrareMex.App.Views.Fragments
{
    /// <summary>Moves the main window between the service list and the notices, and logs out (MainViewModel.LogoutCommand).</summary>
    public partial class NavigationPanel : UserControl
    {
        public NavigationPanel()
        {
            InitializeComponent();
        }

        private async void ServiceButton_Click(object sender, RoutedEventArgs e)
        {
            // When the panel is hosted by any window other than a MainWindow, the click does
            // nothing.
            if (Window.GetWindow(this) is MainWindow mainWindow)
                await mainWindow.NavigateToPage(PageFactory.CreateServiceEntry(), true);
        }

        private async void NoticeButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new NoticeView, just as each service click builds a new service
            // view through PageFactory.
            if (Window.GetWindow(this) is MainWindow mainWindow)
                await mainWindow.NavigateToPage(new NoticeView());
        }
    }
}
