/*
 * Checks the sign-in fields and calls the portal's sign-in. On success it saves the tokens and the
 * remember choices and marks the app state as signed in. Each outcome reaches the view only as a
 * Ui signal.
 */
using System;
using System.Threading.Tasks;
using Telsavex.Core.API;
using Telsavex.Core.Security;
using Telsavex.Core.UiActions;
using Telsavex.Core.UiActions.Payloads;
using Telsavex.Core.Utils;

namespace BrareMex.App.ViewModels
{
    public class LoginViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private readonly AuthClient _authClient = new();

        public event EventHandler<UiSignal<LoginEvents, object?>>? Ui;

        /// <summary>
        /// Signs in through the portal API. On success the tokens, the member type and the
        /// remember-ID and auto sign-in choices are stored, and App.State holds the user.
        /// </summary>
        public async Task Login(string id, string pw, bool rememberId, bool autoLogin)
        {
            // An empty id is reported before the password is checked, and neither case reaches the
            // server.
            if (string.IsNullOrWhiteSpace(id))
            {
                Signal(LoginEvents.IdEmpty);
                return;
            }
            if (string.IsNullOrWhiteSpace(pw))
            {
                Signal(LoginEvents.PasswordEmpty);
                return;
            }

            try
            {
                // A refused sign-in comes back as null, and a null Data is treated the same way;
                // both are reported as unauthorized.
                var result = (await _authClient.SignIn(id, pw))?.Data;
                if (result == null)
                {
                    Signal(LoginEvents.Unauthorized);
                    return;
                }

                SecureSettings.Update(s =>
                {
                    s.AccessToken = result.AccessToken;
                    s.RefreshToken = result.RefreshToken;
                    s.MemberType = result.MemberType;
                    s.IsRememberId = rememberId;
                    // Turning a choice off clears its stored id, so an id remembered earlier does
                    // not survive.
                    s.UserId = rememberId ? id : string.Empty;
                    s.IsAutoLogin = autoLogin;
                    s.AutoLoginId = autoLogin ? id : string.Empty;
                });
                // The app state is set only after the settings are saved, so a save that throws
                // leaves the user signed out.
                App.State.IsLogin = true;
                App.State.CurrentUserId = id;
                Signal(LoginEvents.LoginSucced);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"Login Error {ex.Message}");
                Signal(LoginEvents.Exception);
            }
        }

        /// <summary>
        /// Signals carry no payload.
        /// </summary>
        private void Signal(LoginEvents e) => Ui?.Invoke(this, new UiSignal<LoginEvents, object?>(e));
    }
}
