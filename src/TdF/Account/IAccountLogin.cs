/*
 * Login methods plus a contract to check login state, log out with success or failure callbacks,
 * and delete stored login data.
 */
using System;

using Selrolor.Playlive.Account;

namespace TdF.Account
{
	public enum LoginMethodType 
	{
		None,
		Device,
		Facebook
	}
	
	public interface IAccountLogin
	{
		bool IsLoggedIn { get; }

        void Logout(Action onSuccess, Action<Exception> onFail);
        void DeleteLoginData();
	}
}
