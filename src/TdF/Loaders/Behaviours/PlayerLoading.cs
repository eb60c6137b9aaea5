/*
 * Loads the signed-in player's data as one loading step by chaining callbacks: the profile's
 * success starts the inventory load, and the polling loop starts the dynamic data load once the
 * inventory is in. The step ends only when the profile, inventory and training flags are all true,
 * and profile or inventory errors go to OnProcessFailed. When the device isn't logged in, nothing
 * loads and success is reported at once.
 */
using System;
using System.Collections;
using TdF.Player;
using TdF.Account;
using UnityEngine;

namespace TdF.Loaders.Behaviours
{
    public class PlayerLoading : LoadingBehaviour
    {
        [Header("Player")]
        [SerializeField] protected bool isProfileLoaded = false;
        [SerializeField] protected bool isInventoryLoaded = false;
        [SerializeField] protected bool isTrainingLoaded = false;
        /// <summary>
        /// Guards against starting LoadDynamicData on every frame while training initialisation is
        /// pending.
        /// </summary>
        private bool dynamicDataLoading = false;

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            if (DeviceLogin.Instance.IsLoggedIn)
            {
                PlayerProfile.Instance.LoadPlayerProfile(OnPlayerProfileLoaded, OnProcessFailed);

                // Each pass checks whether the inventory has arrived and, if so, starts the
                // dynamic data unless it is already loading.
                while (!isProfileLoaded || !isInventoryLoaded || !isTrainingLoaded)
                {
                    if (isInventoryLoaded && !isTrainingLoaded && !dynamicDataLoading)
                        LoadDynamicData();

                    yield return null;
                }
            }
            // Cleared here because PreProcess does not reset it, so a later run can start dynamic
            // data again.
            dynamicDataLoading = false;
            PostProcess();
        }

        private void OnPlayerProfileLoaded()
        {
            isProfileLoaded = true;

            // The inventory is reset before each load, so a rerun starts from empty.
            PlayerInventory.Instance.Reset();
            PlayerInventory.Instance.LoadPlayerInventory(OnPlayerInventoryLoaded, OnProcessFailed);
        }

        private void OnPlayerInventoryLoaded()
        {
            isInventoryLoaded = true;
        }

        private void LoadDynamicData()
        {
            // Set first so the next loop pass doesn't call this again before the training callback
            // arrives.
            dynamicDataLoading = true;

            GameDataManager.Instance.LoadDynamicData();
            Selrolor.TdF.GenericUpgradeManager.Instance.LoadData();
            TrainingManager.Instance.ClearCyclistBenefits();
            TrainingManager.Instance.Initialize((isSuccess) =>
            {
                // A failed training initialize leaves the flag false, and the dynamic data load starts again.
                isTrainingLoaded = isSuccess;
                if (!isSuccess)
                    dynamicDataLoading = false;
            });

            // These inits take no callback and aren't awaited; only training gates the step.
            Selrolor.TdF.ActionsLevelingManager.Instance.Init(null);
            Selrolor.TdF.ServiceLocator.Instance.Staff.Init(null);
            Selrolor.TdF.ServiceLocator.Instance.Weather.Init(null);
        }

        /// <summary>
        /// Clears all three flags so the loop waits afresh on each run.
        /// </summary>
        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            isProfileLoaded = false;
            isInventoryLoaded = false;
            isTrainingLoaded = false;
        }
    }
}
