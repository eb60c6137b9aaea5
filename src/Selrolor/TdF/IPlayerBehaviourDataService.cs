/*
 * Records player events such as launches, stamina spent and pack purchases. It returns when a
 * given pack label was last bought and saves or loads its state as JSON.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.TdF
{
    public interface IPlayerBehaviourDataService
    {
        void GameLaunched();
        void StaminaSpent(int amount);
        void PackPurchased(string packLabel);

        /// <summary>
        /// Looks up the purchase time per pack label; the label must match what was passed to
        /// PackPurchased.
        /// </summary>
        DateTime GetLastDatePackPurchased(string packLabel);
        
        #region ISavedData
        string SaveToJSON();
        Dictionary<string, object> SaveToJSONObject();
        void LoadFromJSON(string json);
        void LoadFromJSONObject(object json);
        #endregion
    }
}
