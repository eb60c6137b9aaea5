/*
 * Cross-promo contract: hooks for game launch and gameplay start and finish, safety blockage start
 * and end, and a SystemLanguage setter.
 */
using UnityEngine;

namespace Selrolor.CrossPromo
{

    public interface ISelrolorCrossPromo
    {
        void GameLaunched();
        void GameplayStarted();
        void GameplayFinished();
        void SetSafetyBlockageEnd();
        void SetSafetyBlockageStart();
        void SetLanguage(SystemLanguage language);

    }
}
