using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TdF.Account;
using Selrolor.Playlive.Entities.Responses;
using Selrolor.Playlive.Entities;

namespace TdF.Loaders.Behaviours
{
    /// <summary>
    /// Signs in through the account flow and waits until login succeeds or a retry leaves the
    /// device logged in.
    /// </summary>
    public class AccountLoading : LoadingBehaviour
    {
        [Header("Login")]
        [SerializeField] protected bool isLoaded = false;

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            AccountFlowManager.Instance.TryToLogin(OnLoginSuccess, OnLoginFail);

            // Polled once per frame; isLoaded is only set from the login callbacks.
            while (!isLoaded)
            {
                yield return null;
            }

            PostProcess();
        }

        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            isLoaded = false;
        }

        protected void OnLoginSuccess(LoginMethodType type)
        {
            //For new server support
            PlayerPrefs.SetInt("NEW_SERVER_ACCOUNT_CREATED_FLAG", 1);
            PlayerPrefs.Save();

            PlayliveManager.Instance.GetGameMaintenanceInfo(null, true);

            isLoaded = true;
        }

        /// <summary>
        /// A failure with no inner exception goes to a second login attempt, or is accepted when
        /// the device is already logged in; a failure that carries an inner exception, or a
        /// second attempt that fails with the device still logged out, aborts loading.
        /// </summary>
        protected void OnLoginFail(System.Exception ex)
        {
            if(ex == null || ex.InnerException == null)
            {
                if(DeviceLogin.Instance.IsLoggedIn)
                    isLoaded = true;
                else
                    AccountFlowManager.Instance.TryToLogin(OnLoginSuccess, retryEx =>
                    {
                        if(DeviceLogin.Instance.IsLoggedIn)
                            isLoaded = true;
                        else
                            OnProcessFailed(retryEx ?? ex ?? new Exception("Login failed"));
                    });
            }
            else
            {
                OnProcessFailed(ex);
            }
        }
    }
}
