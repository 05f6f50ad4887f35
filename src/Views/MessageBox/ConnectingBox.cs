namespace BrareMex.App.Views.MessageBox
{
    /// <summary>Shows while a VPN connect is under way.</summary>
    public class ConnectingBox : MessageWindow
    {
        public ConnectingBox() : base("VPN 접속 중입니다...", false, false)
        {
        }
    }
}
