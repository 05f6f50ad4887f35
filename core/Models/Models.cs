/*
 * Plain data handed between the VPN connection and its callers: the session being dialed, and a
 * command parsed by CommandPipeServer.
 */
using Telsavex.Core.API.ApiModels;
using Telsavex.Core.Constants;

namespace Telsavex.Core.Models
{
    public class VpnSessionContext
    {
        public string? SubId { get; set; }
        public VPNProtocol Protocol { get; set; }
        public AccessInfo? AccessInfo { get; set; }
    }

    /// <summary>A command from another program: "connect [subId] [protocol]" or "disconnect".</summary>
    public class CommandModel
    {
        public string Cmd { get; set; } = string.Empty;
        public string SubId { get; set; } = string.Empty;
        /// <summary>
        /// EMPTY when the command has no third word or one that is not a VPNProtocol name.
        /// </summary>
        public VPNProtocol Protocol { get; set; }
    }
}
