/*
 * Results of a sign-in attempt that its view reacts to.
 */
namespace Telsavex.Core.UiActions.Payloads
{
    public enum LoginEvents
    {
        LoginSucced,
        IdEmpty,
        PasswordEmpty,
        Unauthorized,
        Exception
    }
}
