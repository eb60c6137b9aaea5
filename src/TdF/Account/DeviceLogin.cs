/*
 * Tracks device login. Being logged in means a Playlive session exists, and a PlayerPrefs flag
 * records whether a device account was created. A successful login sets the flag and goes on to
 * profile creation, and a failed login clears it.
 */
using System;
using UnityEngine;

namespace TdF.Account
{
	public class DeviceLogin : Singleton<DeviceLogin>, IAccountLogin
	{
		private const string USER_CREATED_KEY = "USER_CREATED_KEY";

        public bool IsLoggedIn
        {
            get
            {
                return Selrolor.Playlive.Services.Registry.SessionProvider.Session != null;
            }
        }

		public bool HasAccountCreated
        {
            get
            {
                // Stored as the text of a bool, and a missing key reads as "false".
                return Convert.ToBoolean(PlayerPrefs.GetString(USER_CREATED_KEY, "false"));
            }

            set
            {
                PlayerPrefs.SetString(USER_CREATED_KEY, value.ToString());
                PlayerPrefs.Save();
            }
        }

		public void LoginSucceed(Action onLoginSuccess, Action<Exception> onLoginFail)
        {
            HasAccountCreated = true;
            AccountManager.Instance.CreatePlayerProfile(onLoginSuccess, onLoginFail);
        }

		public void LoginFailed()
		{
            HasAccountCreated = false;
		}

        public void Logout(Action onSuccess, Action<Exception> onFail)
        {
            if (IsLoggedIn)
            {

            }

            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        public void DeleteLoginData()
        {
            // Removing the key makes HasAccountCreated read false again.
            PlayerPrefs.DeleteKey(USER_CREATED_KEY);
            PlayerPrefs.Save();
        }
    }
}
