/*
 * Opens alerts, confirms and progress boxes with the current main window as owner when that window
 * is showing. It dims the main window until each box closes. Alerts and confirms block, while
 * progress boxes come back open for the caller to close.
 */
using System.Windows;
using BrareMex.App.Services.Interface;
using BrareMex.App.Views;
using BrareMex.App.Views.MessageBox;

namespace BrareMex.App.Services
{
    /// <summary>Shows the message boxes over the current main window, dimmed while a box is open.</summary>
    public class DialogService : IDialogService
    {
        public bool ShowConfirm(string message) => Open(new MessageWindow(message, true)).ShowDialog() == true;

        /// <summary>
        /// Puts the service id on its own first line, so ("vpn0001", "msg") shows "[vpn0001]\nmsg".
        /// </summary>
        public bool ShowConfirm(string subId, string message) => ShowConfirm($"[{subId}]\n{message}");

        public void ShowAlert(string message) => Open(new MessageWindow(message, false)).ShowDialog();

        public ConnectingBox ConnectingBox() => Show(new ConnectingBox());

        public DisConnectingBox DisConnectingBox() => Show(new DisConnectingBox());

        private static T Show<T>(T box) where T : Window
        {
            Open(box).Show();
            return box;
        }

        private static T Open<T>(T box) where T : Window
        {
            var owner = Application.Current.MainWindow;
            // A main window hidden to the tray is not made the owner, so the box stands alone.
            if (owner != null && owner != box && owner.IsVisible)
                box.Owner = owner;
            Dim(owner, true);
            // The window dimmed here is the one undimmed, even if the main window changes while
            // the box is open.
            box.Closed += (_, _) => Dim(owner, false);
            return box;
        }

        private static void Dim(Window? window, bool show)
        {
            if (window is MainWindow main)
                main.ShowDim(show);
            else if (window is LoginWindow login)
                login.ShowDim(show);
        }
    }
}
