namespace BrareMex.App.Views.MessageBox
{
    /// <summary>Shows while a VPN disconnect is under way.</summary>
    public class DisConnectingBox : MessageWindow
    {
        public DisConnectingBox() : base("VPN 접속을 해제하는 중입니다...", false, false)
        {
        }
    }
}
