/*
 * Login window for a LoginViewModel. The constructor sets the view model as DataContext, listens
 * to its Ui signal and wires the input events. On Loaded, LoadSettings is queued at idle priority:
 * it fills the fields from SecureSettings and, when auto-login applies, marks App.State as logged
 * in and opens the main window through PageFactory. A button click or Enter passes the entered
 * values to Login. The view model reports the result through its Ui signal, which UiHandler runs
 * on the UI thread and turns into focus changes, error tags and a message. Any edit clears that
 * error state.
 */
using Telsavex.Core.Security;
using Telsavex.Core.UiActions;
using Telsavex.Core.UiActions.Payloads;
using Telsavex.Core.Utils;
using BrareMex.App.Navigation;
using BrareMex.App.ViewModels;
using BrareMex.App.Views.Fragments;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareMex.App.Views
{
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Created once in the constructor and also used as DataContext; every login attempt and
        /// every outcome signal goes through this instance.
        /// </summary>
        private readonly LoginViewModel _loginViewModel;

        /// <summary>
        /// Number of ShowDim(true) calls not yet matched by ShowDim(false); the overlay is visible
        /// while this is above zero.
        /// </summary>
        private int _dimCount = 0;

        public LoginWindow()
        {
            InitializeComponent();

            _loginViewModel = new LoginViewModel();
            DataContext = _loginViewModel;
			
            // Login results reach the window only through this event, so it is subscribed before
            // any login can start.
            _loginViewModel.Ui += UiHandler;

            // Both boxes share one handler, so editing either one clears the error display for
            // both.
            UserIdBox.TextChanged += Input_TextChanged;
            PasswordBox.PasswordChanged += Input_TextChanged;

            LoginButton.Click += LoginButton_Click;

            // Enter in either box acts as a login click; see LoginView_KeyDown.
            UserIdBox.KeyDown += LoginView_KeyDown;
            PasswordBox.KeyDown += LoginView_KeyDown;

            Loaded += LoginWindow_Loaded;
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // ApplicationIdle runs LoadSettings only after pending higher-priority dispatcher work
            // is done, so the window finishes loading before a possible auto-login.
            Dispatcher.BeginInvoke(new Action(LoadSettings), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void LoadSettings()
        {
            var settings = SecureSettings.Load();

            // The fields are filled from the stored settings whether or not auto-login follows.
            UserIdBox.Text = settings.UserId;
            RememberIdCheck.IsChecked = settings.IsRememberId;
            AutoLoginCheck.IsChecked = settings.IsAutoLogin;
            ApplicationVersion.Content = "ver. " + Assembly.GetExecutingAssembly().GetName().Version.ToString();

            try
            {
                // Auto-login needs the flag and a non-blank stored id. For example, IsAutoLogin
                // true with AutoLoginId "  " skips this block and leaves the window for manual
                // entry.
                if (settings.IsAutoLogin && !string.IsNullOrWhiteSpace(settings.AutoLoginId))
                {
                    AutoLoginCheck.IsChecked = settings.IsAutoLogin;

                    // App.State is set before the main window is created, because MainWindow reads
                    // CurrentUserId when it loads.
                    App.State.IsLogin = true;
                    App.State.CurrentUserId = settings.AutoLoginId;

                    PageFactory.CreateMainWindow();
                }

                Focus();
            }
            catch (Exception ex)
            {
                // A failure in the auto-login path is logged and swallowed, and the login window
                // stays open.
                LogManager.Instance.Log("AutoLogin Failed " + ex.Message);
            }
        }

        private void UiHandler(object? sender, UiSignal<LoginEvents, object?> s)
        {
            // Invoke marshals the handler to the UI thread, and the raising thread waits until the
            // controls are updated.
            Dispatcher.Invoke(() =>
            {
                switch (s.Event)
                {
                    case LoginEvents.LoginSucced:
                        // The main window is created only while this login window is still the
                        // application's main window; otherwise the signal is ignored.
                        if (Application.Current.MainWindow is LoginWindow)
                        {
                            PageFactory.CreateMainWindow();
                        }
                        break;

                    case LoginEvents.IdEmpty:
                    case LoginEvents.PasswordEmpty:
                        // The password box gets focus first and the id box second, so when both
                        // are empty the id box ends up focused.
                        if (PasswordBox.Password.Length == 0)
                            PasswordBox.Focus();
                        if (UserIdBox.Text.Length == 0)
                            UserIdBox.Focus();
                        // Both borders are flagged, and the message is the same one shown for
                        // Unauthorized.
                        UserIdBorder.Tag = "Error";
                        PasswordBorder.Tag = "Error";
                        ErrorMessageBlock.Text = "※ 아이디 / 비밀번호가 일치하지 않습니다.";
                        ErrorMessageBlock.Visibility = Visibility.Visible;
                        break;

                    case LoginEvents.Unauthorized:
                        // On Unauthorized the id is kept, the password is cleared and refocused,
                        // and only the password border is flagged.
                        PasswordBox.Password = string.Empty;
                        PasswordBox.Focus();
                        PasswordBorder.Tag = "Error";
                        ErrorMessageBlock.Text = "※ 아이디 / 비밀번호가 일치하지 않습니다.";
                        ErrorMessageBlock.Visibility = Visibility.Visible;
                        break;

                    case LoginEvents.Exception:
                        // A communication failure shows only a message and leaves the borders
                        // untouched.
                        ErrorMessageBlock.Text = "서버와의 통신이 원활하지 않습니다.";
                        ErrorMessageBlock.Visibility = Visibility.Visible;
                        break;

                    default:
                        break;
                }
            });
        }

        private void Input_TextChanged(object sender, RoutedEventArgs e)
        {
            // ClearValue removes the local Tag rather than setting a new one, so the border falls
            // back to its default or styled value.
            if (Equals(UserIdBorder.Tag, "Error"))
                UserIdBorder.ClearValue(TagProperty);
            if (Equals(PasswordBorder.Tag, "Error"))
                PasswordBorder.ClearValue(TagProperty);
            if (!string.IsNullOrWhiteSpace(ErrorMessageBlock.Text))
            {
                ErrorMessageBlock.Text = string.Empty;
                // Hidden rather than Collapsed keeps the block's layout space, so the form does
                // not shift.
                ErrorMessageBlock.Visibility = Visibility.Hidden;
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            var userId = UserIdBox.Text.Trim() ?? string.Empty;
            var userPw = PasswordBox.Password.Trim() ?? string.Empty;
            // An unchecked or indeterminate (null) checkbox counts as false.
            var autoLogin = AutoLoginCheck.IsChecked ?? false;
            var rememberId = RememberIdCheck.IsChecked ?? false;

            await _loginViewModel?.Login(userId, userPw, rememberId, autoLogin);
        }

        private void LoginView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the Click routed event sends Enter through the same LoginButton_Click
                // path; Handled stops further handling of the key.
                LoginButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
            }
        }

        public void ShowDim(bool show)
        {
            // Example: two show calls and one hide leave a count of 1, so the overlay stays
            // visible; an extra hide at 0 is clamped rather than going negative.
            if (show)
                _dimCount++;
            else
                _dimCount = Math.Max(0, _dimCount - 1);

            DimLayer.Visibility = _dimCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DragPoint(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
                GetWindow(this)?.DragMove();
        }

        private void FocusOut(object sender, MouseButtonEventArgs e)
        {
            // Clears both the logical focus in this window's focus scope and the keyboard focus,
            // so text boxes lose focus.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
            Keyboard.ClearFocus();
        }
    }
}
