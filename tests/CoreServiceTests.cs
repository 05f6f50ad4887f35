using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using Telsavex.Core.Constants;
using Telsavex.Core.Ipc;
using Telsavex.Core.Models;
using Telsavex.Core.Security;
using Telsavex.Core.Services;
using static Telsavex.Core.Constants.VpnConnectionStatus;

namespace Telsavex.Core.Tests;

[Collection("portal")]
public class CoreServiceTests(Portal portal)
{
    /// <summary>
    /// The singleton that the Portal fixture creates through VpnConnection.Initialize; every test
    /// here shares it.
    /// </summary>
    private static readonly VpnConnection Vpn = VpnConnection.Instance!;
    /// <summary>
    /// xUnit builds a new instance for each test, so this record starts empty every time.
    /// </summary>
    private readonly List<(VpnConnectionStatus, string?)> _seen = [];

    /// <summary>Runs the action and gives each status raised meanwhile, with its SubId.</summary>
    private async Task<List<(VpnConnectionStatus, string?)>> Watch(Func<Task> action)
    {
        EventHandler<(VpnConnectionStatus status, VpnSessionContext context)> handler = (sender, e) =>
        {
            Assert.Same(Vpn, sender);
            // The list is locked so that raises from other threads cannot interleave their writes.
            lock (_seen)
                _seen.Add((e.status, e.context.SubId));
        };
        Vpn.OnStatusChanged += handler;
        try
        {
            await action();
        }
        finally
        {
            // The handler is removed even when the action throws, so later events are not recorded
            // here.
            Vpn.OnStatusChanged -= handler;
        }
        return _seen;
    }

    private async Task Until(int count)
    {
        // Polls every 100 ms, up to 50 times (about five seconds), and never fails on its own; a
        // status that never arrives shows up in the later Assert.Equal.
        for (var i = 0; i < 50 && _seen.Count < count; i++)
            await Task.Delay(100);
    }

    [Theory]
    [InlineData(VPNProtocol.OpenVPN)]
    [InlineData(VPNProtocol.PPTP)]
    public async Task Connects_then_disconnects_with_the_statuses_in_order(VPNProtocol protocol)
    {
        await Portal.SignIn("mainuser", "main-pass-1");
        var seen = await Watch(async () =>
        {
            Assert.True(await Vpn.ConnectAsync(protocol, "vpn0002", SrvTypeCode.Dynamic));
            Assert.True(Vpn.IsConnected);
            Assert.Equal(("vpn0002", "198.51.100.27"), (Vpn.Session.SubId, Vpn.Session.AccessInfo?.Pip));
            Assert.NotNull(Vpn.LastConnectTime);
            Assert.True(await Vpn.DisconnectAsync());
        });

        Assert.False(Vpn.IsConnected);
        Assert.Equal([(Connecting, "vpn0002"), (Connected, "vpn0002"), (Disconnecting, "vpn0002"), (Disconnected, "vpn0002")], seen);
    }

    [Theory]
    [InlineData(VPNProtocol.OpenVPN)]
    [InlineData(VPNProtocol.PPTP)]
    public async Task A_dialer_that_refuses_fails_the_connect(VPNProtocol protocol)
    {
        await Portal.SignIn("mainuser", "main-pass-1");
        var seen = await Watch(async () => Assert.False(await Vpn.ConnectAsync(protocol, "vpn0004", SrvTypeCode.Dynamic)));

        Assert.Equal([(Connecting, "vpn0004"), (Failed, "vpn0004")], seen);
        Assert.False(Vpn.IsConnected);
        // A connect that fails leaves no session id behind.
        Assert.Null(Vpn.Session.SubId);
    }

    [Fact]
    public async Task An_openvpn_restart_reconnects_and_an_exit_nobody_asked_for_drops_the_tunnel()
    {
        await Portal.SignIn("mainuser", "main-pass-1");
        var seen = await Watch(async () =>
        {
            Assert.True(await Vpn.ConnectAsync(VPNProtocol.OpenVPN, "vpn0001", SrvTypeCode.Dedi));
            // SIGUSR1 asks OpenVPN to restart its connection, and -f matches the stub by its
            // command line.
            Process.Start("pkill", ["-USR1", "-f", "stubs/vpn/openvpn"]).WaitForExit();
            // Waits for ReConnecting and the second Connected before the kill.
            await Until(4);
            // SIGKILL ends the dialer without any disconnect being requested, and the connection
            // reports this as ForceDisconnected.
            Process.Start("pkill", ["-KILL", "-f", "stubs/vpn/openvpn"]).WaitForExit();
            await Until(5);
        });

        Assert.Equal([(Connecting, "vpn0001"), (Connected, "vpn0001"), (ReConnecting, "vpn0001"), (Connected, "vpn0001"),
            (ForceDisconnected, "vpn0001")], seen);
        Assert.False(Vpn.IsConnected);
    }

    [Fact]
    public async Task Connecting_again_replaces_the_session_that_is_up()
    {
        await Portal.SignIn("mainuser", "main-pass-1");
        var seen = await Watch(async () =>
        {
            Assert.True(await Vpn.ConnectAsync(VPNProtocol.OpenVPN, "vpn0001", SrvTypeCode.Dedi));
            // The second connect first takes down the OpenVPN session, so Disconnecting and
            // Disconnected for vpn0001 come before vpn0002's Connecting.
            Assert.True(await Vpn.ConnectAsync(VPNProtocol.L2TP, "vpn0002", SrvTypeCode.Dynamic));
            Assert.True(await Vpn.DisconnectAsync());
        });

        Assert.Equal([(Connecting, "vpn0001"), (Connected, "vpn0001"), (Disconnecting, "vpn0001"), (Disconnected, "vpn0001"),
            (Connecting, "vpn0002"), (Connected, "vpn0002"), (Disconnecting, "vpn0002"), (Disconnected, "vpn0002")], seen);
    }

    [Fact]
    public async Task A_connect_disconnected_before_it_is_up_is_canceled()
    {
        await Portal.SignIn("mainuser", "main-pass-1");
        var seen = await Watch(async () =>
        {
            // Not awaited, so the disconnect below arrives while the connect is still under way.
            var connect = Vpn.ConnectAsync(VPNProtocol.OpenVPN, "vpn0001", SrvTypeCode.Dedi);
            Assert.True(await Vpn.DisconnectAsync());
            Assert.False(await connect);
        });

        Assert.Equal([(Connecting, "vpn0001"), (Canceled, "vpn0001")], seen);
    }

    [Fact]
    public async Task An_unreachable_api_is_a_network_error()
    {
        // Binding port 0 gets a free port from the system; stopping the listener leaves that port
        // closed, so connects to it are refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closed = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        SecureSettings.Initialize(Portal.Options(closed));
        try
        {
            var seen = await Watch(async () => Assert.False(await Vpn.ConnectAsync(VPNProtocol.PPTP, "vpn0001", SrvTypeCode.Dedi)));
            Assert.Equal([(Connecting, "vpn0001"), (NetworkError, "vpn0001")], seen);
        }
        finally
        {
            SecureSettings.Initialize(Portal.Options(portal.Url));
        }
    }

    [Fact]
    public async Task A_pipe_command_reaches_ReceiveCommand()
    {
        var received = new TaskCompletionSource<CommandModel>();
        // Each sign-in starts a server on the same name; both take commands.
        foreach (var server in new[] { new CommandPipeServer(), new CommandPipeServer() })
        {
            // Both handlers feed one TaskCompletionSource, and TrySetResult keeps whichever
            // command arrives first.
            server.ReceiveCommand += (_, cmd) => received.TrySetResult(cmd);
            server.Start("BrareMexTestPipe", "BrareMex");
        }

        await using (var client = new NamedPipeClientStream(".", "BrareMexTestPipe", PipeDirection.Out))
        {
            await client.ConnectAsync(5000);
            // The writer is disposed before the client, so the text is flushed before the pipe
            // closes.
            await using var writer = new StreamWriter(client);
            await writer.WriteAsync("connect vpn0001 pptp");
        }

        var cmd = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // The text is split into command, service id and protocol, with pptp read as
        // VPNProtocol.PPTP.
        Assert.Equal(("connect", "vpn0001", VPNProtocol.PPTP), (cmd.Cmd, cmd.SubId, cmd.Protocol));
    }

    [Fact]
    public async Task A_command_written_to_Command_txt_reaches_ReceiveCommand()
    {
        var server = new CommandPipeServer();
        var received = new TaskCompletionSource<CommandModel>();
        server.ReceiveCommand += (_, cmd) => received.TrySetResult(cmd);
        // Called before the file is written below, and it then picks up that write.
        server.TxtCommandReceive();

        // As App.ProcessArguments writes a second launch's arguments.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Key", "Command.txt"), "disconnect");

        var cmd = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // A command with no id or protocol gives an empty SubId and VPNProtocol.EMPTY.
        Assert.Equal(("disconnect", "", VPNProtocol.EMPTY), (cmd.Cmd, cmd.SubId, cmd.Protocol));
    }

    [Fact]
    public async Task An_update_check_that_finds_no_newer_version_lets_the_start_go_on()
    {
        var log = Path.Combine(AppContext.BaseDirectory, "Log", $"{DateTime.Now:yyyy-MM-dd}.log");
        // Counts today's logged update-check failures, or zero when no log exists yet, so the
        // check is judged only by the lines it adds.
        int Failures() => File.Exists(log) ? File.ReadAllLines(log).Count(l => l.Contains("update check failed")) : 0;
        var before = Failures();

        // Were the API's version newer, the updater would start and this process end.
        await new SettingManager("BrareMex").CheckForUpdatesAsync("Updater", 1);

        Assert.Equal(before, Failures());
    }
}
