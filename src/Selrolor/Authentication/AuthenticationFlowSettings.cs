/*
 * A Unity component that survives scene loads and assembles the login flow. The flow combines an
 * email/password credential source kept in PlayerPrefs, the registry's session provider and
 * application ID, and a guest account creator chosen by GuestAccountType.
 */
using Selrolor.Playlive;
using Selrolor.Playlive.Services;
using System;
using UnityEngine;

namespace Selrolor.Authentication
{
    public class AuthenticationFlowSettings : MonoBehaviour
    {
        public InitialAccountType GuestAccountType;

        private void Awake()
        {
            // Keeps the settings object alive across scene loads.
            DontDestroyOnLoad(transform.gameObject);
        }

        public virtual LoginFlow Build()
        {
            IGuestAccountCreator guestAccountCreator = CreateGuestAccountCreator();

            var emailPasswordCredentialSource = new PlayerPrefsEmailPasswordCredentialSource(
                Registry.ApplicationId);

            var loginFlow = new LoginFlow(
                emailPasswordCredentialSource,
                Registry.SessionProvider,
                Registry.ApplicationId,
                guestAccountCreator);

            return loginFlow;
        }

        protected IGuestAccountCreator CreateGuestAccountCreator()
        {
            IGuestAccountCreator guestAccountCreator = null;

            switch (GuestAccountType)
            {
                case InitialAccountType.TemporaryAccount:
                    guestAccountCreator = new TemporaryAccountCreator(Registry.AccountRequestFactory);
                    break;
                default:
                    // Any type other than TemporaryAccount throws here, so Build fails before a
                    // LoginFlow is constructed.
                    throw new NotImplementedException("This mode is not implemented.");
            }

            return guestAccountCreator;
        }
    }
}
