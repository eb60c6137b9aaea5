/*
 * Facebook side of the login interface, delegating login state and logout to FacebookManager.
 * After a Facebook login, the device-account flag is cleared, FacebookManager is told of the
 * login, and the player profile is created.
 */
using System;

namespace TdF.Account
{
    public class FacebookLogin : Singleton<FacebookLogin>, IAccountLogin
    {
        public bool IsLoggedIn
        {
            get { return FacebookManager.Instance.IsLoggedIn; }
        }

        public void LoginSucceed(Action onLoginSuccess, Action<Exception> onLoginFail)
        {
            DeviceLogin.Instance.HasAccountCreated = false;
            FacebookManager.Instance.OnLoggedIn();
            AccountManager.Instance.CreatePlayerProfile(onLoginSuccess, onLoginFail);
        }

        public void Logout(Action onSuccess, Action<Exception> onFail)
        {
            if (IsLoggedIn)
            {
                FacebookManager.Instance.Logout();
            }

            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        public void DeleteLoginData()
        {

        }
    }
}
