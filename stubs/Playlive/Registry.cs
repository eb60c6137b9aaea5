// Stand-in for the Playlive SDK registry: configuration, the request factories (all routed to the
// in-process stand-in server), the session provider, the logger and server maintenance info.
using System;
using System.Collections;
using Selrolor.Playlive.Logging;
using Selrolor.Playlive.Protocol;
using Selrolor.Playlive.Services;

namespace Selrolor.Playlive
{
    public static class Registry
    {
        public const string VersionAPI = "1.0";

        public static Uri PlatformURL;
        public static string ApplicationId;
        public static IRequestHandlerFactory PlayliveRequestHandlerFactory;
        public static IRequestHandlerFactory ExternalRequestHandlerFactory;
        public static IProtocolSerializer ProtocolSerializer;
        public static ILog Log = new MultiChannelLogger(null);
        public static float MinTimeSecondsBetweenAsyncPools;
        public static float MaxTimeSecondsBetweenAsyncPools;
        public static float MinTimeSecondsBetweenRetries;
        public static float MaxTimeSecondsBetweenRetries;
        public static int MaxAsyncPoolRequests;
        public static string ApplicationLabel { get; private set; }
        public static string CachePath { get; private set; }

        public static readonly ISessionProvider SessionProvider = new SessionProvider();
        public static readonly ServerMaintenance ServerMaintenance = new ServerMaintenance();

        public static readonly IAccountRequestFactory AccountRequestFactory = new AccountRequestFactory();
        public static readonly IOAuthRequestFactory OAuthRequestFactory = new OAuthRequestFactory();
        public static readonly IProfileRequestFactory ProfileRequestFactory = new ProfileRequestFactory();
        public static readonly IInventoryRequestFactory InventoryRequestFactory = new InventoryRequestFactory();
        public static readonly IExchangeRequestFactory ExchangeRequestFactory = new ExchangeRequestFactory();
        public static readonly IItemUpgradeRequestFactory ItemUpgradeRequestFactory = new ItemUpgradeRequestFactory();
        public static readonly IResourceRequestFactory<Entities.Item> ItemResourceRequestFactory = new ResourceRequestFactory<Entities.Item>();
        public static readonly IResourceRequestFactory<Entities.Setting> SettingResourceRequestFactory = new ResourceRequestFactory<Entities.Setting>();
        public static readonly IResourceRequestFactory<Entities.IAPPackage> IAPPackageResourceRequestFactory = new ResourceRequestFactory<Entities.IAPPackage>();
        public static readonly IResourceRequestFactory<Entities.FileHandler> FileResourceRequestFactory = new ResourceRequestFactory<Entities.FileHandler>();
        public static readonly IResourceRequestFactory<Entities.CustomResource> CustomResourceRequestFactory = new ResourceRequestFactory<Entities.CustomResource>();
        public static readonly IIAPRequestFactory IAPGoogleRequestFactory = new IAPRequestFactory("google");
        public static readonly IIAPRequestFactory IAPAppleRequestFactory = new IAPRequestFactory("apple");
        public static readonly IIAPPurchaseHistoryRequestFactory IAPPurchaseHistoryRequestFactory = new IAPPurchaseHistoryRequestFactory();
        public static readonly IMessageRequestFactory MessageRequestFactory = new MessageRequestFactory();
        public static readonly IRelationRequestFactory RelationRequestFactory = new RelationRequestFactory();
        public static readonly IClanRequestFactory ClanRequestFactory = new ClanRequestFactory();
        public static readonly IClanLeaderboardRequestFactory ClanLeaderboardRequestFactory = new ClanLeaderboardRequestFactory();
        public static readonly IScoreRequestFactory ScoreRequestFactory = new ScoreRequestFactory();
        public static readonly ILeaderboardRequestFactory LeaderboardRequestFactory = new LeaderboardRequestFactory();
        public static readonly IExternalDownloadRequestFactory ExternalDownloadRequestFactory = new ExternalDownloadRequestFactory();

        public static void Configure(string applicationLabel, string cachePath, object sessionParameters = null)
        {
            ApplicationLabel = applicationLabel;
            CachePath = cachePath;
            Server.Data.AnswerWebRequests();
            Log.Log("registry", LogSeverity.Info, "Configured " + applicationLabel + " against " + PlatformURL);
        }
    }

    /// <summary>The platform's maintenance window, fetched with GetInfo().</summary>
    public class ServerMaintenance
    {
        public MaintenanceInfo Info { get; private set; }
        public Exception Error { get; private set; }

        public IEnumerator GetInfo()
        {
            var request = new PlayliveRequest<MaintenanceInfo>(server => server.GetMaintenanceInfo());
            yield return request.Send();
            Error = request.Error;
            Info = request.IsSuccessful ? request.Result : null;
        }
    }

    public class MaintenanceInfo
    {
        public DateTime StartTime;
        public DateTime EndTime;

        public bool IsMaintenanceInProgress(DateTime now)
        {
            return StartTime <= now && now < EndTime;
        }
    }

    public static class CommonSettings
    {
        public static string APP_VERSION = "1.3.6";
        public static uint VERIFIED_APPLICATION_RESOURCES_VERSION = 129;
    }
}
