/*
 * Makes sure the signed-in account has a player profile. It asks PlayliveManager for the profile
 * and, when none comes back, creates one from a template. onSuccess runs once a profile exists or
 * has been made, while fetch and creation errors are logged and passed to onFail. Either callback
 * may be null.
 */
using System;
using Selrolor.Playlive.Entities;
using UnityEngine;

namespace TdF.Account
{
    public class AccountManager : Singleton<AccountManager>
    {
        public void CreatePlayerProfile(Action onSuccess, Action<Exception> onFail)
        {
            PlayliveManager.Instance.GetProfile((profile) => OnReceiveProfiles(profile, onSuccess, onFail),
                (ex) => OnReceiveProfileFail(ex, onFail));
        }

        void OnReceiveProfiles(Profile profile, Action onSuccess, Action<Exception> onFail)
        {
            // A null profile delivered on the success path means the account has none yet, so one
            // is created from the template.
            if (profile == null)
            {
                PlayliveManager.Instance.CreateProfileFromTemplate(
                    (newProfile) => OnPlayerProfileCreated(newProfile, onSuccess),
                    (ex) => OnPlayerProfileCreationFail(ex, onFail));
            }
            else if (onSuccess != null)
            {
                onSuccess();
            }
        }

        void OnReceiveProfileFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError("[AccountManager] OnReceiveProfileFail. ex:" + ex.Message);

            if (onFail != null)
            {
                onFail(ex);
            }
        }

        /// <summary>
        /// The new profile itself is not used here; only onSuccess is signalled.
        /// </summary>
        void OnPlayerProfileCreated(Profile playerProfile, Action onSuccess)
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        void OnPlayerProfileCreationFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError("[AccountManager] OnPlayerProfileCreationFail. ex:" + ex.Message);

            if (onFail != null)
            {
                onFail(ex);
            }
        }
    }
}
