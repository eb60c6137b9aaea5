/*
 * Public facade for the cross-promo feature. Init builds the logic and server handlers and starts
 * loading, and every game event on ISelrolorCrossPromo is forwarded unchanged to the logic
 * handler. Init has to run before any of these calls, because the handlers are only created there.
 */
using UnityEngine;

/*
 * PUBLIC API 
 */

namespace Selrolor.CrossPromo
{
	using CrossPromoInternal;
    public interface ISelrolorCrossPromo
    {
        void GameLaunched();
        void GameplayStarted();
        void GameplayFinished();
        void SetSafetyBlockageEnd();
        void SetSafetyBlockageStart();
        void SetLanguage(SystemLanguage language);
    }

	public class SelrolorCrossPromo : MonoBehaviour, ISelrolorCrossPromo
	{
		/// <summary>
		/// Set by SelrolorCrossPromoConfig, not by this class.
		/// </summary>
		public static SelrolorCrossPromo Instance;

		SelrolorCrossPromoServerHandling serverHandler;
		SelrolorCrossPromoLogicHandling logicHandler;

		public SelrolorCrossPromo()
		{
			
		}

		public void Init(bool usePlayliveInitFromPlugin, string playliveServerAddress, string playliveAppId, string playliveFileLabelWithCrossPromoConfig, int playliveFileVersion, bool loggingEnabled)
		{
			// The logic handler is created first because its StaticDataReady method becomes the
			// server handler's ready callback, which receives the parsed list once the images are
			// prepared.
			logicHandler = new SelrolorCrossPromoLogicHandling(loggingEnabled);
			serverHandler = new SelrolorCrossPromoServerHandling(usePlayliveInitFromPlugin, playliveServerAddress, playliveAppId, playliveFileLabelWithCrossPromoConfig, playliveFileVersion, loggingEnabled, logicHandler.StaticDataReady);
			serverHandler.Init();
			logicHandler.Init();

			// Keeps the handler object, and with it both handlers, across scene loads.
			DontDestroyOnLoad(gameObject);
		}

        public void GameLaunched()
        {
            logicHandler.GameLaunched();
        }

        public void GameplayStarted()
        {
            logicHandler.GameplayStarted();
        }

        public void GameplayFinished()
        {
            logicHandler.GameplayFinished();
        }

        public void SetSafetyBlockageEnd()
        {
            logicHandler.SetSafetyBlockageEnd();
        }

        public void SetSafetyBlockageStart()
        {
            logicHandler.SetSafetyBlockageStart();
        }

        public void SetLanguage(SystemLanguage language)
        {
            logicHandler.SetLanguage(language);
        }

		public void DebugForceShow()
		{
			logicHandler.DebugForceShow();
		}
	}
}
