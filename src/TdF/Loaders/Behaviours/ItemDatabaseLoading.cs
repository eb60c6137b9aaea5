/*
 * Loads the item database as one loading step, only when the device is logged in. When logged in,
 * it waits each frame for OnItemsLoaded, which starts in-app purchasing and sets the flag; errors
 * go to OnProcessFailed.
 */
using System;
using System.Collections;
using TdF.Shop;
using TdF.ResourcesManagement;
using TdF.Account;
using UnityEngine;

namespace TdF.Loaders.Behaviours
{
    public class ItemDatabaseLoading : LoadingBehaviour
    {
        [Header("Login")]
        [SerializeField] protected bool areItemsLoaded = false;

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            // When logged out, nothing is requested and success is reported at once.
            if (DeviceLogin.Instance.IsLoggedIn)
            {
                ItemDatabase.Instance.LoadItemDatabase(OnItemsLoaded, OnProcessFailed);

                while (!areItemsLoaded)
                {
                    yield return null;
                }
            }

            PostProcess();
        }

        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            areItemsLoaded = false;
        }

        private void OnItemsLoaded()
        {
            // Login is checked again here, because it is read when the callback runs, not when the
            // load started.
            if (DeviceLogin.Instance.IsLoggedIn)
            {
                IAPManager.Instance.InitializePurchasing();
            }
            
            areItemsLoaded = true;
        }
    }
}
