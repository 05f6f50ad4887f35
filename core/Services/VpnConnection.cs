using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Telsavex.Core.API;
using Telsavex.Core.API.ApiModels;
using Telsavex.Core.Constants;
using Telsavex.Core.Models;
using Telsavex.Core.Utils;

namespace Telsavex.Core.Services
{
    /// <summary>
    /// The program's one VPN tunnel. OpenVPN runs as the "openvpn" process for as long as the
    /// tunnel is up; PPTP, L2TP and IKEv2 are dialed by Windows' "rasdial" through a phonebook
    /// entry written to Key/ in the program's folder. Both programs are found through PATH.
    /// </summary>
    public class VpnConnection
    {
        private const string UpLine = "Initialization Sequence Completed";
        private const string RestartLine = "process restarting";
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(60);

        private readonly string _name;
        private readonly string _folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Key");
        private readonly ServiceClient _serviceClient = new();
        private Process? _process;
        private bool _canceled;

        private VpnConnection(string name) => _name = name;

        public static VpnConnection? Instance { get; private set; }

        public bool IsConnected { get; private set; }

        /// <summary>The session being dialed or up; an empty context when there is none.</summary>
        public VpnSessionContext Session { get; private set; } = new();

        public VpnConnectionStatus ConnectProgress { get; private set; } = VpnConnectionStatus.Disconnected;

        public DateTime? LastConnectTime { get; private set; }

        public event EventHandler<(VpnConnectionStatus status, VpnSessionContext context)>? OnStatusChanged;

        private string AuthFile => Path.Combine(_folder, _name + ".auth");

        public static void Initialize(string name) => Instance = new VpnConnection(name);

        public async Task<bool> ConnectAsync(VPNProtocol protocol, string subId, SrvTypeCode srvType)
        {
            // The user has already agreed to drop the session that is up.
            if (IsConnected)
                await DisconnectAsync();

            var context = new VpnSessionContext { SubId = subId, Protocol = protocol };
            _canceled = false;
            Session = context;
            Raise(VpnConnectionStatus.Connecting, context);
            try
            {
                context.AccessInfo = (await _serviceClient.GetAccessInfo(subId))?.Data;
                if (context.AccessInfo != null && !_canceled && await (protocol == VPNProtocol.OpenVPN
                        ? StartOpenVpn(context.AccessInfo)
                        : Dial(protocol, context.AccessInfo)))
                {
                    LastConnectTime = DateTime.Now;
                    IsConnected = true;
                    Raise(VpnConnectionStatus.Connected, context);
                    return true;
                }
                Raise(_canceled ? VpnConnectionStatus.Canceled : VpnConnectionStatus.Failed, context);
            }
            catch (Exception ex)
            {
                // The API out of reach is a network error; a dialer that cannot start fails the connect.
                LogManager.Instance.Log($"Connect {subId}: {ex.Message}");
                Raise(ex is HttpRequestException ? VpnConnectionStatus.NetworkError : VpnConnectionStatus.Failed, context);
            }
            return false;
        }

        public async Task<bool> DisconnectAsync()
        {
            // A connect that is not up yet is called off, and ConnectAsync reports Canceled.
            if (ConnectProgress == VpnConnectionStatus.Connecting)
            {
                _canceled = true;
                Kill();
                return true;
            }
            if (!IsConnected)
                return false;

            var context = Session;
            Raise(VpnConnectionStatus.Disconnecting, context);
            IsConnected = false;
            var result = true;
            if (context.Protocol == VPNProtocol.OpenVPN)
            {
                // Waited for, so that its exit does not take the credentials of the next connect.
                Kill();
                await _process!.WaitForExitAsync();
            }
            else
                result = await Rasdial(_name, "/DISCONNECT") == 0;
            Raise(VpnConnectionStatus.Disconnected, context);
            return result;
        }

        private async Task<bool> StartOpenVpn(AccessInfo info)
        {
            Directory.CreateDirectory(_folder);
            var config = Path.Combine(_folder, _name + ".ovpn");
            File.WriteAllLines(AuthFile, new[] { info.UserName, info.Password });
            File.WriteAllText(config, $"client\ndev tun\nproto udp\nremote {info.Host} 1194\nauth-user-pass \"{AuthFile}\"\n");

            var up = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var process = new Process { StartInfo = StartInfo("openvpn", "--config", config), EnableRaisingEvents = true };
            process.OutputDataReceived += (_, e) => OnOpenVpnLine(e.Data, up);
            process.Exited += (_, _) => OnOpenVpnExit(up);
            _process = process;
            process.Start();
            process.BeginOutputReadLine();

            if (await Task.WhenAny(up.Task, Task.Delay(ConnectTimeout)) != up.Task)
                Kill();
            return await up.Task;
        }

        private void OnOpenVpnLine(string? line, TaskCompletionSource<bool> up)
        {
            if (line == null)
                return;
            // The first up line completes the connect; a later one ends a restart.
            if (line.Contains(UpLine) && !up.TrySetResult(true) && IsConnected)
                Raise(VpnConnectionStatus.Connected, Session);
            else if (line.Contains(RestartLine) && IsConnected)
                Raise(VpnConnectionStatus.ReConnecting, Session);
        }

        private void OnOpenVpnExit(TaskCompletionSource<bool> up)
        {
            File.Delete(AuthFile);
            // An exit before the tunnel is up fails the connect; one that nobody asked for drops it.
            if (!up.TrySetResult(false) && IsConnected)
                Raise(VpnConnectionStatus.ForceDisconnected, Session);
        }

        private async Task<bool> Dial(VPNProtocol protocol, AccessInfo info)
        {
            var (device, strategy) = protocol switch
            {
                VPNProtocol.PPTP => ("PPTP", 1),
                VPNProtocol.L2TP => ("L2TP", 3),
                VPNProtocol.IKEV2 => ("IKEv2", 7),
                _ => throw new ArgumentOutOfRangeException(nameof(protocol))
            };
            Directory.CreateDirectory(_folder);
            var phonebook = Path.Combine(_folder, _name + ".pbk");
            File.WriteAllText(phonebook, $"[{_name}]\r\nMEDIA=rastapi\r\nDEVICE=vpn\r\nDevice=WAN Miniport ({device})\r\n"
                + $"PhoneNumber={info.Host}\r\nVpnStrategy={strategy}\r\n");
            return await Rasdial(_name, info.UserName, info.Password, "/PHONEBOOK:" + phonebook) == 0;
        }

        private async Task<int> Rasdial(params string[] args)
        {
            using var process = Process.Start(StartInfo("rasdial", args))!;
            _process = process;
            LogManager.Instance.Log("rasdial: " + (await process.StandardOutput.ReadToEndAsync()).Trim());
            await process.WaitForExitAsync();
            return process.ExitCode;
        }

        private static ProcessStartInfo StartInfo(string fileName, params string[] args)
        {
            var info = new ProcessStartInfo(fileName) { RedirectStandardOutput = true, CreateNoWindow = true };
            foreach (var arg in args)
                info.ArgumentList.Add(arg);
            return info;
        }

        private void Kill()
        {
            try
            {
                _process?.Kill(true);
            }
            catch (InvalidOperationException)
            {
                // The process has already ended and been released.
            }
        }

        private void Raise(VpnConnectionStatus status, VpnSessionContext context)
        {
            // After a final status there is no session, and ConnectProgress reads Disconnected.
            var ongoing = status is VpnConnectionStatus.Connecting or VpnConnectionStatus.ReConnecting
                or VpnConnectionStatus.Connected or VpnConnectionStatus.Disconnecting;
            ConnectProgress = ongoing ? status : VpnConnectionStatus.Disconnected;
            if (!ongoing)
            {
                IsConnected = false;
                Session = new VpnSessionContext();
            }
            OnStatusChanged?.Invoke(this, (status, context));
        }
    }
}
