namespace Telsavex.Core.Constants
{
    public enum VPNProtocol
    {
        EMPTY,
        OpenVPN,
        PPTP,
        L2TP,
        IKEV2
    }

    /// <summary>The API's service types: Dedi is a fixed IP, Dynamic a changing one.</summary>
    public enum SrvTypeCode
    {
        Dedi,
        Dynamic,
        Static
    }

    public enum VpnConnectionStatus
    {
        Connecting,
        ReConnecting,
        Connected,
        Disconnecting,
        Disconnected,
        NetworkError,
        Failed,
        Canceled,
        ForceDisconnected
    }
}
