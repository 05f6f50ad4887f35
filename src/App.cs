/*
 * Runs the client's startup and lifetime. A launch with arguments only writes them to a command
 * file and exits. A second launch asks the running instance to show itself, and a non-elevated
 * launch restarts itself elevated. The elevated first instance builds the tray icon, initializes
 * protected settings and the VPN connection, and awaits an update check before showing the login
 * window and hooking message preprocessing. A registered window message links the instances:
 * ActivateExistingInstance posts it, and HandleMessage in the running instance restores and
 * activates a window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Telsavex.Core.Security;
using Telsavex.Core.Services;
using Telsavex.Core.Utils;
using BrareMex.App.ViewModels;
using BrareMex.App.Views;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using static PentaVPN.Helper.ScaleParseHelper;

namespace BrareMex.App
{
    public partial class App : System.Windows.Application
    {
        public static AppState State { get; } = new AppState();
        private const string MAIN_VIEW_NAME = "MainWindow";
        /// <summary>
        /// Held in a static field so the owned mutex stays referenced for the life of the process.
        /// </summary>
        private static System.Threading.Mutex? _mutex;
        /// <summary>
        /// RegisterWindowMessage returns the same number in every process for the same string,
        /// which is how a second launch and the running instance agree on this message.
        /// </summary>
        private static readonly int ShowAppMessage = RegisterWindowMessage("show_BrareMex");
        private LoginWindow? _window;
        private System.Windows.Forms.NotifyIcon _notifyIcon;
        private TrayMenu? _trayMenu;

        /// <summary>
        /// Set only in ExitApp, just before shutdown.
        /// </summary>
        public bool _isExit;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int RegisterWindowMessage(string lpString);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string? lpClassName, string? lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ChangeWindowMessageFilter(uint msg, uint dwFlag);

        public NotifyIcon TrayIcon => _notifyIcon;
        public TrayMenu? TrayMenu => _trayMenu;

        /// <summary>
        /// OnStartup is async void, so WPF treats startup as finished at the first await, and
        /// StartWindow runs only after the update check completes.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // The mutex is named machine-wide, so createdNew is false whenever another process
            // already holds "BrareMex".
            _mutex = new System.Threading.Mutex(true, "BrareMex", out createdNew);

            // Arguments are checked before the instance test, so a launch with arguments never
            // activates or restarts anything, even while another instance runs.
            if (e.Args.Length > 0)
            {
                ProcessArguments(e.Args);
                Shutdown();
                return;
            }
            if (!createdNew)
            {
                ActivateExistingInstance();
                Shutdown();
                return;
            }
            if (!IsRunAsAdministrator())
            {
                // The elevated copy is started without arguments, which is consistent because a
                // launch with arguments has already exited above. The mutex is let go first so
                // that the elevated copy becomes the running instance, and this process shuts
                // down whether it started or the UAC prompt was declined.
                _mutex.ReleaseMutex();
                _mutex.Dispose();
                RestartAsAdmin();
                Shutdown();
                return;
            }

            base.OnStartup(e);
            // Forces software rendering for every WPF window in the process; it is set before any
            // window is created here.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            try
            {
                string basePath = AppDomain.CurrentDomain.BaseDirectory;

                // Any failure here, such as a missing Assets\Icon.ico beside the executable,
                // leaves _notifyIcon null and startup goes on without a tray icon.
                _notifyIcon = new NotifyIcon()
                {
                    Icon = new System.Drawing.Icon(Path.Combine(basePath, "Assets", "Icon.ico")),
                    Visible = true,
                    Text = "BrareMex"
                };

                _notifyIcon.MouseDown += NotifyIcon_MouseDown;
                _notifyIcon.DoubleClick += (s, args) => { ShowMainWindow(); };
            }
            catch
            {
                _notifyIcon = null;
            }

            //Initialize Secure Settings
            SecureSettings.Initialize(new SecureOptions
            {
                BrandName = "BrareMex",
                HomeURL = "https://dev.portal.example",
                AdmURL = "https://dev.adm.portal.example",

                Entropy = Encoding.UTF8.GetBytes("<ENTROPY_PLACEHOLDER>"),
                Scope = DataProtectionScope.LocalMachine,

                DefaultConnectSelected = "사용 안함",
                DefaultDisConnectSelected = "사용 안함",
                AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
            });

            VpnConnection.Initialize("BrareMex");

            var updateManager = new SettingManager("BrareMex");
            // The login window appears only after this await returns, so a slow check delays it
            // and an exception here ends OnStartup before StartWindow.
            await updateManager.CheckForUpdatesAsync("Updater", 1);

            StartWindow();
        }

        /// <summary>
        /// A right click toggles the menu. An open menu is hidden; otherwise the single TrayMenu is
        /// created on first use and shown. Other buttons are ignored.
        /// </summary>
        private void NotifyIcon_MouseDown(object? sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            // _isTrayMenuOpen is tracked by hand in this handler: it is set after each show and
            // cleared after each hide done here.
            if (_trayMenu?._isTrayMenuOpen == true)
            {
                _trayMenu.Hide();
                _trayMenu._isTrayMenuOpen = false;
                return;
            }

            if (_trayMenu == null)
                _trayMenu = new TrayMenu();

            ShowTrayMenu();
            _trayMenu._isTrayMenuOpen = true;
        }

        private void ShowTrayMenu()
        {
            // Puts the menu's right edge at the cursor and its bottom 10 below it: cursor (1800,
            // 1000) with a 200×300 menu gives Left 1600 and Top 710.
            getMouseCursorPosition(out System.Drawing.Point cursorPosition);

            _trayMenu.Left = cursorPosition.X - _trayMenu.Width;
            _trayMenu.Top = (cursorPosition.Y - _trayMenu.Height) + 10;
            _trayMenu.Topmost = true;

            _trayMenu.Show();
            _trayMenu.Activate();
            _trayMenu.Focusable = true;
            _trayMenu.Focus();
        }

        /// <summary>
        /// Does nothing until a main window is assigned; otherwise it shows, un-minimizes and
        /// activates it, so a hidden or minimized window comes to the front.
        /// </summary>
        internal void ShowMainWindow()
        {
            if (Current.MainWindow == null)
                return;

            if (!Current.MainWindow.IsVisible)
                Current.MainWindow.Show();

            if (Current.MainWindow.WindowState == WindowState.Minimized)
                Current.MainWindow.WindowState = WindowState.Normal;

            Current.MainWindow.Activate();
        }

        internal async void ExitApp()
        {
            // The disconnect is awaited before the icon is hidden and shutdown begins, so exit
            // waits for it to finish.
            await VpnConnection.Instance?.DisconnectAsync();
            _isExit = true;
            _notifyIcon.Visible = false;
            Current.Shutdown();
        }

        private static void ActivateExistingInstance()
        {
            // Windows are found by title alone. Posting rather than sending means this process
            // does not wait on the running instance before it shuts down.
            var mainHandle = FindWindow(null, "Main");
            if (mainHandle != IntPtr.Zero)
                PostMessage(mainHandle, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);

            var loginHandle = FindWindow(null, "Login");
            if (loginHandle != IntPtr.Zero)
                PostMessage(loginHandle, (uint)ShowAppMessage, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// True only when the current token is in the Administrators role; an unelevated token
        /// under UAC reports false, which triggers the restart.
        /// </summary>
        private bool IsRunAsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The runas verb with shell execute starts the same executable through the elevation
        /// prompt. Any failure, including a declined prompt, returns false.
        /// </summary>
        private static bool RestartAsAdmin()
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = Process.GetCurrentProcess().MainModule.FileName,
                    UseShellExecute = true,
                    Verb = "runas"
                };

                Process.Start(startInfo);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void StartWindow()
        {
            _window = new LoginWindow();
            // ActivateExistingInstance searches for this title, so changing it stops a second
            // launch from reaching this window.
            _window.Title = "Login";

            _window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _window.Show();
            // Topmost is raised and then cleared around Activate to bring the new window to the
            // front once without pinning it above others.
            _window.Topmost = true;
            _window.Activate();
            _window.Topmost = false;

            // This hook sees the posted show message on the UI thread before dispatch, whichever
            // window it was posted to. This instance runs elevated, so the message is let through
            // (MSGFLT_ADD) from a second launch that is not.
            ChangeWindowMessageFilter((uint)ShowAppMessage, 1);
            System.Windows.Interop.ComponentDispatcher.ThreadPreprocessMessage += HandleMessage;
        }

        private static void ProcessArguments(string[] args)
        {
            try
            {
                // Arguments are joined with single spaces, so args a and "b c" produce a b c. The
                // text overwrites Key\Command.txt under the executable's folder, creating the
                // folder first. Errors are swallowed, and the caller shuts down either way.
                var command = String.Join(" ", args);
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Key", "Command.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, command);
            }
            catch (Exception) { }
        }

        private void HandleMessage(ref System.Windows.Interop.MSG msg, ref bool handled)
        {
            if (msg.message != ShowAppMessage)
                return;

            // Picks the first loaded window, falling back to MainWindow, and makes it visible and
            // normal-sized.
            var window = Current.Windows
                .OfType<System.Windows.Window>()
                .FirstOrDefault(w => w.IsLoaded) ?? Current.MainWindow;

            if (window is null)
                return;

            if (window.Visibility != Visibility.Visible)
                window.Visibility = Visibility.Visible;

            if (window.WindowState != WindowState.Normal)
                window.WindowState = WindowState.Normal;

            // Only the login window is activated; its earlier Topmost value is put back
            // afterwards.
            if (_window != null)
            {
                bool prev = _window.Topmost;
                _window.Topmost = true;
                _window.Activate();
                _window.Topmost = prev;
            }

            // Marking the message handled stops it from being dispatched any further.
            handled = true;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null check covers a failed icon creation; disposing removes the icon from the
            // tray.
            _notifyIcon?.Dispose();
            base.OnExit(e);
        }
    }
}
