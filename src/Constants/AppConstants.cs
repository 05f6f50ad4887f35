/*
 * Popup texts, in Korean, for the app's dialogs: the prompt for connecting while another service
 * is connected, a network error, a failed connect, a dropped connection and the logout confirm.
 */
namespace BrareMex.App.Constants
{
    public static class AppConstants
    {
        public static class PopupMessages
        {
            public const string DuplicateConnect = "이미 접속 중인 서비스가 있습니다.\n접속을 끊고 이 서비스에 접속하시겠습니까?";
            public const string NetworkError = "서버와의 통신이 원활하지 않습니다.\n잠시 후 다시 시도해 주세요.";
            public const string ConnectFailed = "VPN 접속에 실패했습니다.";
            public const string ForceDisConnectFailed = "VPN 접속이 끊어졌습니다.";
            public const string LogoutConfirm = "로그아웃 하시겠습니까?\n접속 중인 VPN은 해제됩니다.";
        }
    }
}
