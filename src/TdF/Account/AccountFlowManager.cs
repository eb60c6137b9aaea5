/*
 * Drives sign-in on top of a Facebook-capable authentication flow that Awake builds once.
 * TryToLogin reads the last login method from PlayerPrefs and either reports it at once or runs
 * the flow's login coroutine. A login that succeeds inspects the session to choose Facebook or
 * device login. A login that fails goes through a chain of error checks that may wipe PlayerPrefs
 * or swap in saved email and password credentials. AttachFacebook persists the account. When a
 * manual merge is needed, it fetches both profiles and lets the player choose which progress to
 * keep through a merge modal. Successful logins record the method and hand off to FacebookLogin or
 * DeviceLogin, which then create the player profile.
 */
using System;
using System.Collections;
using Selrolor.Authentication;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using TdF.Player;
using UnityEngine;

namespace TdF.Account
{
    public class AccountFlowManager : Singleton<AccountFlowManager>
    {
        private AbstractModalController _MergeModal;
        private AuthenticationFlowSettings settings;
        private ILoginFlow flow;

        /// <summary>
        /// PlayerPrefs key holding the LoginMethodType as an int.
        /// </summary>
        private const string USER_LOGIN_METHOD_KEY = "USER_LOGIN_METHOD_KEY";

		//ADDITIONAL LOGIN PlayerPrefs KEY
		const string OTHER_SOURCE_MAIL_KEY = "SelrolorPlayliveOtherSourceMail";
		/// <summary>
		/// ES2 keys for the email and password that OnUserAuthenticated saves, and the profile id
		/// that the fallback in OnUserAuthenticationFailed reads and logs.
		/// </summary>
		const string OTHER_SOURCE_PASS_KEY = "SelrolorPlayliveOtherSourcePass";
		public const string OTHER_SOURCE_PROFILE_KEY = "SelrolorPlayliveOtherSourcePlayerProfile";

		/// <summary>
		/// Looks the modal up once and caches it. While ModalManager has no instance, this returns
		/// null and tries again on the next access.
		/// </summary>
		private AbstractModalController MergeModal
        {
            get
            {
                if (_MergeModal == null && ModalManager.Instance != null)
                {
                    _MergeModal = ModalManager.Instance.GetModal<AbstractModalController>(ModalNames.MergeModal.ToString());
                }

                return _MergeModal;
            }
        }

        void Awake()
        {
			// The settings component is added to this GameObject, and guests get a temporary
			// account. Build produces the flow used by the login, persist and merge coroutines, so
			// Awake must run before any of them.
			var settings = gameObject.AddComponent<AuthenticationFlowWithFacebookSettings>();

            this.settings = settings;
            settings.GuestAccountType = InitialAccountType.TemporaryAccount;

            settings.FacebookApplicationId = "YOUR_FACEBOOK_APP_ID";

            flow = settings.Build();
        }

        /// <summary>
        /// Reports the login method through onSuccess. A fresh login runs when no method is saved,
        /// or when the saved one is Device or Facebook but no session exists. Otherwise the saved
        /// method is returned without contacting the server.
        /// </summary>
        public void TryToLogin(Action<LoginMethodType> onSuccess, Action<Exception> onFail)
        {
            var loginMethodType = LoadLoginMethod();

			if ((loginMethodType == LoginMethodType.Device && !DeviceLogin.Instance.IsLoggedIn) ||
                (loginMethodType == LoginMethodType.Facebook && !DeviceLogin.Instance.IsLoggedIn) ||
                (loginMethodType == LoginMethodType.None))
            {
                // The method is read again after authentication because OnUserAuthenticated stores
                // the one actually used.
                StartCoroutine(Authenticate(() => { onSuccess(LoadLoginMethod()); }, onFail));
            }
            else
            {
                onSuccess(loginMethodType);
            }
        }

        /// <summary>
        /// With forceRemote set, the merge modal is skipped and remote progress is kept if a manual
        /// merge turns out to be needed.
        /// </summary>
        public void AttachFacebook(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail, bool forceRemote=false)
        {
            StartCoroutine(PersistAccount(loadingScreen, onSuccess, onFail, forceRemote));
        }

        public void DetachFacebook(Action onSuccess, Action<Exception> onFail)
        {
            StartCoroutine(DisableAccountPersistence(onSuccess, onFail));
        }

        public void LogoutFacebook(Action onSuccess, Action<Exception> onFail)
        {
            // After a successful logout the saved method becomes None, so the next TryToLogin runs
            // a full login again.
            FacebookLogin.Instance.Logout(() =>
                {
                    SaveLoginMethod(LoginMethodType.None);

                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                },
                ex =>
                {
                    Debug.LogError(String.Format("[AccountFlowManager] LogoutFacebook ex: {0}", ex.Message));

                    if (onFail != null)
                    {
                        onFail(ex);
                    }
                });
        }

        private void SaveLoginMethod(LoginMethodType method)
        {
            PlayerPrefs.SetInt(USER_LOGIN_METHOD_KEY, (int)method);
            PlayerPrefs.Save();
        }

        private LoginMethodType LoadLoginMethod()
        {
            // Returns None when the key has never been written, for example on first launch or
            // after PlayerPrefs.DeleteAll in the failure handling below.
            return (LoginMethodType)PlayerPrefs.GetInt(USER_LOGIN_METHOD_KEY, (int)LoginMethodType.None);
        }

        private IEnumerator Authenticate(Action onSuccess, Action<Exception> onFail)
        {

			// Waits for the flow's login. The outcome is read afterwards from flow.LoginError, so
			// success means no error was recorded.
			yield return flow.Login();

            if (flow.LoginError == null)
            {
                OnUserAuthenticated(onSuccess, onFail);
            }
            else
            { 
                // A true result means the failure was handled by a progress reset or a credential
                // swap, and onFail then receives null instead of the exception. A false result
                // passes the original error on.
                if (OnUserAuthenticationFailed(flow.LoginError) == false)
                {
                    if (onFail != null) onFail(flow.LoginError);
                }
                else
                {
                    if (onFail != null) onFail(null);
                }
            }
        }

        private IEnumerator PersistAccount(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail, bool forceRemote)
        {
            // A ManualMergeRequired error leads to the merge choice. Any other error goes straight
            // to onFail.
            yield return flow.PersistAccount();

            if (flow.PersistentAccountCreationError != null)
            {
                HandlePersistentAccountCreationFailure(loadingScreen, flow.PersistentAccountCreationError, onSuccess, onFail,forceRemote);
            }
            else
            {
                SaveLoginMethod(LoginMethodType.Facebook);
                FacebookLogin.Instance.LoginSucceed(onSuccess, onFail);
            }
        }

        private IEnumerator DisableAccountPersistence(Action onSuccess, Action<Exception> onFail)
        {
			// On success the method becomes Device, Facebook is logged out without callbacks, and
			// DeviceLogin goes on to profile creation. On failure the flow's error is logged and
			// passed to onFail.
			yield return flow.DisableAccountPersistence();

            if (flow.PersistentAccountDisableError == null)
            {
                SaveLoginMethod(LoginMethodType.Device);
                FacebookLogin.Instance.Logout(null, null);
                DeviceLogin.Instance.LoginSucceed(onSuccess, onFail);
            }
            else
            {
                Debug.LogError("[AccountFlowManager] Failed to disable account persistence: " + flow.PersistentAccountDisableError.Message);
                onFail(flow.PersistentAccountDisableError);
            }
        }

        private IEnumerator PresentProgressToUser(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail,bool forceRemote)
        {
			// Finds the OAuth account that matches the stored Facebook credentials. It then
			// requests the profiles of that account and of the current session's account, and
			// offers the merge choice only when both requests succeed.
			var persitentCredentials = LoadPersistentAccountCredentials();

            var criteria = new Criteria();
            criteria.SetFieldFilter(AccountOAuthFields.UserId, persitentCredentials.UserId);
            criteria.SetFieldFilter(AccountOAuthFields.ProviderName, persitentCredentials.Provider.Value);

            var accountRequest = Registry.OAuthRequestFactory.PrepareGetAuthenticationsRequest(criteria);

            yield return accountRequest.Send();


			if (accountRequest.Error != null) {
				Debug.LogError ("[AccountFlowManager] Could not find persistent account: " + accountRequest.Error);
				onFail (accountRequest.Error);
				yield break;
			}


            // An empty result means no OAuth account has that user id and provider. When there are
            // several matches, the first match's AccountId is used.
            if (accountRequest.Result.Count == 0) 
            {
                Debug.LogError("[AccountFlowManager] Could not find persistent account - there is no OAuth account with such user ID.");
                onFail(new Exception("[AccountFlowManager] Could not find persistent account - there is no OAuth account with such user ID."));
                yield break;
            }

            var persistentAccountId = accountRequest.Result[0].AccountId;

            var criteriaForProfile = new ProfileCriteria();
            criteriaForProfile.SetFieldFilter(ProfileFields.AccountId, persistentAccountId);

			var persistentProfile = Registry.ProfileRequestFactory.PrepareGetProfilesRequest (criteriaForProfile);

			var sessionProfileCriteria = new ProfileCriteria();
			sessionProfileCriteria.SetFieldFilter (ProfileFields.AccountId, Registry.SessionProvider.Session.AccountId);
			var sessionProfileRequest = Registry.ProfileRequestFactory.PrepareGetProfilesRequest (sessionProfileCriteria);

			// The two profile requests are sent one after the other, and their errors are checked
			// together below.
			yield return sessionProfileRequest.Send ();

            yield return persistentProfile.Send();


            if (sessionProfileRequest.Error == null && persistentProfile.Error == null)
            {
				// Without forceRemote, the loading screen is hidden and the modal decides: confirm
				// keeps the remote progress and cancel keeps the local progress.
				if (!forceRemote) {
					loadingScreen.SetActive (false);
					MergeModal.TransitionIn();
					MergeModal.confirmCallback = () => StartCoroutine(KeepRemoteProgress(loadingScreen, onSuccess, onFail));
					MergeModal.cancelCallback = () => StartCoroutine(KeepLocalProgress(loadingScreen, onSuccess, onFail));
				} else {
					// With forceRemote, remote progress is kept directly and the player profile is
					// reloaded before onSuccess runs.
					StartCoroutine (KeepRemoteProgress (loadingScreen, () => PlayerProfile.Instance.LoadPlayerProfile(onSuccess, onFail), onFail));
				}
            }
            else
            {
                // Each failed request is logged and reported through onFail separately.
                if (sessionProfileRequest.Error != null)
                {
                    Debug.LogError("[AccountFlowManager] An error ocurred when fetching local account progress: " + sessionProfileRequest.Error.Message);
                    onFail(sessionProfileRequest.Error);
                }

                if (persistentProfile.Error != null)
                {
					Debug.LogError("[AccountFlowManager] An error ocurred when fetching persistent account progress: " + persistentProfile.Error.Message);
					onFail(persistentProfile.Error);
                }
            }
        }

        /// <summary>
        /// Runs when the player cancels the merge modal. It passes the persistent Facebook
        /// credentials first and the local email credentials second to ResumeMerging.
        /// KeepRemoteProgress passes the same two in the opposite order, and that order is the only
        /// difference between the two methods.
        /// </summary>
        private IEnumerator KeepLocalProgress(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail)
        {
            loadingScreen.SetActive(true);
            MergeModal.TransitionOut();

			var sourceCredentials = LoadPersistentAccountCredentials();
			var destinationCredentials = LoadLocalAccountCredentials();

			yield return flow.ResumeMerging(sourceCredentials, destinationCredentials);


            // Merge errors surface through PersistentAccountCreationError, the same property that
            // PersistAccount checks.
            if (flow.PersistentAccountCreationError != null)
            {
                Debug.LogError("[AccountFlowManager] Failed to merge progress: " + flow.PersistentAccountCreationError.Message);
                onFail(flow.PersistentAccountCreationError);
            }
            else
            {
				SaveLoginMethod(LoginMethodType.Facebook);
                FacebookLogin.Instance.LoginSucceed(onSuccess, onFail);
            }
			// The loading screen is hidden after either outcome, once the merge coroutine has
			// finished.
			loadingScreen.SetActive(false);
        }

        /// <summary>
        /// Runs on confirm in the merge modal, or directly when forceRemote is set.
        /// </summary>
        private IEnumerator KeepRemoteProgress(GameObject loadingScreen, Action onSuccess, Action<Exception> onFail)
        {
            loadingScreen.SetActive(true);
            MergeModal.TransitionOut();

            var sourceCredentials = LoadPersistentAccountCredentials();
            var destinationCredentials = LoadLocalAccountCredentials();

            yield return flow.ResumeMerging(destinationCredentials, sourceCredentials);

            if (flow.PersistentAccountCreationError != null)
            {
                Debug.LogError("[AccountFlowManager] Failed to merge progress: " + flow.PersistentAccountCreationError.Message);
                onFail(flow.PersistentAccountCreationError);
            }
            else
            {
				SaveLoginMethod(LoginMethodType.Facebook);
                FacebookLogin.Instance.LoginSucceed(onSuccess, onFail);
            }
            loadingScreen.SetActive(false);
        }

        /// <summary>
        /// Chooses the method from the session properties. Facebook is chosen only when both an
        /// access token and an OAuth provider name are present; otherwise device login is used.
        /// </summary>
        private void OnUserAuthenticated(Action onSuccess, Action<Exception> onFail)
        { 
            var session = Registry.SessionProvider.Session;
            var properties = session.Properties;

            var isFacebookAccessTokenPresent = properties != null && properties.ContainsKey("access_token");
            bool isFacebookUsed = properties != null && properties.ContainsKey("oauth_provider_name");

			if (isFacebookAccessTokenPresent && isFacebookUsed) { 
				SaveLoginMethod(LoginMethodType.Facebook); FacebookLogin.Instance.LoginSucceed(onSuccess, onFail);
			} else {
				// For device login, the email and password kept in PlayerPrefs are copied into ES2
				// under the other-source keys when both are set, so OnUserAuthenticationFailed can
				// try them later.
				SaveLoginMethod(LoginMethodType.Device); DeviceLogin.Instance.LoginSucceed(onSuccess, onFail);

				//retrieve Device Login
				EmailPasswordLoginData emailPassCredential = null;
				var credentialSource = new PlayerPrefsEmailPasswordCredentialSource(Registry.ApplicationId);
				credentialSource.Load(out emailPassCredential);

				if(emailPassCredential != null){
					if (emailPassCredential.EmailAddress != null && emailPassCredential.Password != null) {
						ES2.Save (emailPassCredential.EmailAddress,OTHER_SOURCE_MAIL_KEY);
						ES2.Save (emailPassCredential.Password, OTHER_SOURCE_PASS_KEY);
					}
				}
			}
		}



		/// <summary>
		/// Handle ADDITIONAL LOGIN flow and eventually return true if it's addtional login account success.
		/// </summary>
		/// <returns><c>true</c>, if user authentication failed was called, <c>false</c> otherwise.</returns>
		/// <param name="error">Error.</param>
		private bool OnUserAuthenticationFailed(Exception error)
        {
            // Logs the error type. Only the UndefinedObjectException branch and the final generic
            // branch can return true. Every other path ends at LoginFailed, which clears
            // HasAccountCreated, and returns false.
            if (error is ServerUnreachableException)
            {
                Debug.LogError("[AccountFlowManager] Server is unreachable. Please try again later.");
            }
            else if (error is ProtocolBrokenException)
            {
                Debug.LogError("[AccountFlowManager] Server responded in unexpected way. Please contact support.");
            }
            else if (error is AuthenticationCanceled)
            {
                Debug.LogError("[AccountFlowManager] User canceled authentication.");
            }
            else if (error is AuthenticationProviderError)
            {
                Debug.LogError("[AccountFlowManager] Provider's SDK failure.");
            }
            else if (error is UndefinedObjectException)
            {
				Debug.LogError("[AccountFlowManager] UndefinedObjectException");

				//add GA events
				GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Critical, "UndefinedObjectException at login");

				// With additional login disabled, the legacy rule applies: if
				// NEW_SERVER_ACCOUNT_CREATED_FLAG was never set, all PlayerPrefs are wiped and
				// true is returned.
				if (!PlayliveManager.ADDITIONAL_LOGIN_ENABLED) {
					//OLD PROCESS, KEEP HERE FOR LEGACY
					Debug.LogError ("[AccountFlowManager] Failed to login using login flow: " + error.Message);
					if (!PlayerPrefs.HasKey ("NEW_SERVER_ACCOUNT_CREATED_FLAG")) {
						Debug.LogError ("[AccountFlowManager] Detected now NEW_SERVER_ACCOUNT_CREATED_FLAG, RESSETING GAME PROGRESS");
						PlayerPrefs.DeleteAll ();
						PlayerPrefs.Save ();
						return true;
					}
				} else {
					
					//NEW PROCESS & PART OF NEW PROCESS
					MobileOAuthLoginData facebookCredential = null;
					Exception fbLoginException = null;
					var fbSource = new FacebookCredentialsProvider (Registry.ApplicationId);
					// The email fallback is tried only when no Facebook credentials can be read.
					fbSource.TryGetCredentials (out facebookCredential, out fbLoginException);

					//if media credential (facebook account) is not connected to account AUTH_OAUTH and there're email & password credentials, use them
					if (facebookCredential == null) {


						string otherSourceMail = (ES2.Exists (OTHER_SOURCE_MAIL_KEY) ? ES2.Load<string> (OTHER_SOURCE_MAIL_KEY) : null);
						string otherSourcePass = (ES2.Exists (OTHER_SOURCE_PASS_KEY) ? ES2.Load<string> (OTHER_SOURCE_PASS_KEY) : null);
						string otherSourceProfileId = (ES2.Exists (OTHER_SOURCE_PROFILE_KEY) ? ES2.Load<string> (OTHER_SOURCE_PROFILE_KEY) : null);


						// Both saved ES2 values must be non-empty before they are compared with
						// the current credentials.
						if (!string.IsNullOrEmpty (otherSourceMail) && !string.IsNullOrEmpty (otherSourcePass)) {

							EmailPasswordLoginData oldCredential = null;
							var PlayerPrefsSource = new PlayerPrefsEmailPasswordCredentialSource (Registry.ApplicationId);
							PlayerPrefsSource.Load (out oldCredential);

							// The ES2 pair is written only when it differs from what PlayerPrefs
							// holds now. If the two already match, nothing is swapped and the
							// method falls through to LoginFailed.
							if (
								oldCredential == null
							    || oldCredential.EmailAddress == null
							    || oldCredential.Password == null
								|| !oldCredential.EmailAddress.Equals (otherSourceMail)
								|| !oldCredential.Password.Equals (otherSourcePass)
							) {

								EmailPasswordLoginData newCredential = new EmailPasswordLoginData(
									otherSourceMail,
									otherSourcePass,
									Registry.ApplicationId);

								if (newCredential != null) {
									
									//switch the credentials
									string infoText =
										"AccountFlowManager::OnUserAuthenticationFailed - UndefinedObjectException - trying other source credentials - " +
										"old: (" + ((oldCredential != null && oldCredential.EmailAddress!=null) ? oldCredential.EmailAddress : "mailNULL") + 
										" ; " + ((oldCredential != null && oldCredential.Password != null) ? "***" : "passNULL") + ") - " +
										"new: (" + otherSourceMail + " ; " + "***" 
										+ ") - profileId: " + (otherSourceProfileId != null ? otherSourceProfileId : "NULL");

									// The log text shows the emails and the profile id, and writes
									// *** in place of each password.
									Debug.LogError ("[AccountFlowManager] " + infoText);

									//AND GA ANALYTICS
									GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Critical, infoText);

									(new PlayerPrefsEmailPasswordCredentialSource (Registry.ApplicationId)).Save (newCredential);
									// Returns true after the ES2 pair has replaced the PlayerPrefs
									// email credentials for this application.
									return true;
								}
							}
						}
					}
				}
                
            }
            else
            {
                // Any other error type uses the same flag check and wipe as the legacy branch
                // above.
                Debug.LogError("[AccountFlowManager] Failed to login using login flow: " + error.Message);
                if (!PlayerPrefs.HasKey("NEW_SERVER_ACCOUNT_CREATED_FLAG"))
                {
                    Debug.LogError("[AccountFlowManager] Detected now NEW_SERVER_ACCOUNT_CREATED_FLAG, RESSETING GAME PROGRESS");
                    PlayerPrefs.DeleteAll();
                    PlayerPrefs.Save();
					return true;
                }
            }
            DeviceLogin.Instance.LoginFailed();
            return false;
        }

        private void HandlePersistentAccountCreationFailure(GameObject loadingScreen, Exception error, Action onSuccess, Action<Exception> onFail,bool forceRemote)
        {
            if (error is ManualMergeRequired)
            {

                StartCoroutine(PresentProgressToUser(loadingScreen, onSuccess, onFail,forceRemote));
            }
            else
            {
                Debug.LogError("[AccountFlowManager] Failed to persist account: " + error.Message);
                onFail(error);
            }
        }

        /// <summary>
        /// Email and password credentials kept in PlayerPrefs for this application, used as the
        /// local side of a merge.
        /// </summary>
        private EmailPasswordLoginData LoadLocalAccountCredentials()
        {
            EmailPasswordLoginData oldCredential = null;
            var credentialSource = new PlayerPrefsEmailPasswordCredentialSource(Registry.ApplicationId);
            credentialSource.Load(out oldCredential);
            return oldCredential;
        }

        /// <summary>
        /// Facebook credentials used as the persistent side of a merge. Any exception from
        /// TryGetCredentials is dropped, and only the credentials are returned.
        /// </summary>
        private MobileOAuthLoginData LoadPersistentAccountCredentials()
        {
            MobileOAuthLoginData facebookCredential = null;
            Exception loginException = null;
            var facebookSource = new FacebookCredentialsProvider(Registry.ApplicationId);
            facebookSource.TryGetCredentials(out facebookCredential, out loginException);
            return facebookCredential;
        }
    }
}
