/*
 * The dialogs the view models use: yes-or-no confirms, alerts, and progress boxes that come back
 * open.
 */
using BrareMex.App.Views.MessageBox;

namespace BrareMex.App.Services.Interface
{
    public interface IDialogService
    {
        bool ShowConfirm(string message);

        bool ShowConfirm(string subId, string message);

        void ShowAlert(string message);

        ConnectingBox ConnectingBox();

        DisConnectingBox DisConnectingBox();
    }
}
