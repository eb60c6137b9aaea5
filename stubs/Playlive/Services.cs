// Stand-in for the Playlive SDK request factories: each Prepare...Request builds a request that the
// in-process stand-in server answers when it is sent.
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Server;

namespace Selrolor.Playlive.Services
{
    public interface ISessionProvider
    {
        Session Session { get; }
    }

    /// <summary>Holds the session of the last successful login (null before).</summary>
    public class SessionProvider : ISessionProvider
    {
        public Session Session { get; internal set; }
    }

    public class ScoreFilteringParameters
    {
        public string LeaderboardId;
        public uint Limit;
        public uint Offset;
        /// <summary>Profile fields and properties to return with each score's Profile.</summary>
        public IList<string> WithProfileData;
    }

    public interface IAccountRequestFactory
    {
        IRequest<PlayerAccount> PrepareCreateTemporaryAccountRequest(string deviceId);
    }

    public interface IOAuthRequestFactory
    {
        IRequest<IList<AccountOAuth>> PrepareGetAuthenticationsRequest(Criteria criteria);
    }

    public interface IProfileRequestFactory
    {
        IRequest<IList<Profile>> PrepareGetProfilesRequest(string accountId);
        IRequest<IList<Profile>> PrepareGetProfilesRequest(Criteria criteria);
        IRequest<Profile> PrepareGetProfileRequest(string profileId);
        IRequest<Profile> PrepareCreateProfileRequest(Profile profile);
        IRequest<bool?> PrepareUpdateProfileRequest(string profileId, Profile profile, string[] propertiesToRemove = null);
    }

    public interface IInventoryRequestFactory
    {
        IRequest<Inventory> PrepareGetInventoryRequest(string profileId);
        IRequest<Inventory> PrepareModifyInventoryRequest(ModificationOrder order);
    }

    public interface IExchangeRequestFactory
    {
        IRequest<BuyTransaction> PrepareBuyRequest(BuyOrder order, string idempotencyId);
    }

    public interface IItemUpgradeRequestFactory
    {
        IRequest<ItemUpgrade> PrepareStartUpgradeRequest(UpgradeOrder order, string idempotencyId);
        IRequest<ItemUpgradeTransaction> PrepareFinishUpgradeRequest(string itemUpgradeId);
        IRequest<ItemUpgradeTransaction> PrepareSpeedupUpgradeRequest(string itemUpgradeId, Price speedupFee);
        IRequest<IList<ItemUpgrade>> PrepareGetOngoingItemUpgradesRequest(Criteria criteria);
    }

    public interface IResourceRequestFactory<T> where T : Resource
    {
        IRequest<IList<T>> PrepareGetResourcesRequest(Criteria criteria);
        IRequest<T> PrepareGetResourceByLabelRequest(string label, uint version);
    }

    public interface IIAPRequestFactory
    {
        IRequest<IAPTransaction> PrepareStartRequest(string profileId, string packageId);
        IRequest<IAPTransaction> PrepareBuyRequest(IAPValidationData validationData);
    }

    public interface IIAPPurchaseHistoryRequestFactory
    {
        IRequest<IList<IAPTransaction>> PrepareGetPlayersTransactionsRequest(string profileId);
    }

    public interface IMessageRequestFactory
    {
        IRequest<IList<Message>> PrepareGetIncomingMessagesRequest(Criteria criteria);
        IRequest<Message> PrepareSendMessageRequest(MessageCreation message);
        IRequest<bool?> PrepareDeleteMessageRequest(string messageId);
    }

    public interface IRelationRequestFactory
    {
        IRequest<IList<Relation>> PrepareGetRelationRequest(string relationId, Criteria criteria = null);
        IRequest<Relation> PrepareCreateRelationRequest(RelationCreation relation);
        IRequest<bool?> PrepareUpdateRelationElementRequest(string relationId, string elementId, RelationUpdate update, string[] propertiesToRemove = null);
        IRequest<bool?> PrepareDeleteRelationElementRequest(string relationId, string elementId);
    }

    public interface IClanRequestFactory
    {
        IRequest<IList<Clan>> PrepareGetClansRequest(Criteria criteria);
        IRequest<IList<Clan>> PrepareGetProfileClansRequest(string profileId);
        IRequest<Clan> PrepareCreateClanRequest(ClanCreation creation);
        IRequest<IList<ClanMember>> PrepareGetClanMembersRequest(string clanId);
        IRequest<bool?> PrepareJoinClanRequest(string clanId, string profileId);
        IRequest<bool?> PrepareLeaveClanRequest(string clanId, string profileId);
        IRequest<bool?> PrepareRemoveClanMemberRequest(string clanId, string profileId);
        IRequest<bool?> PrepareChangeOwnerRequest(string clanId, string profileId, string newOwnerProfileId);
    }

    public interface IClanLeaderboardRequestFactory
    {
        IRequest<ClanLeaderboardsConfiguration> PrepareGetClanLeaderboardsConfigurationRequest();
        IRequest<IList<ClanScore>> PrepareGetClanScoresRequest(uint limit, uint offset, string clanLeaderboardName);
    }

    public interface IScoreRequestFactory
    {
        IRequest<Score> PrepareSubmitScoreRequest(string leaderboardId, string profileId, long value);
        IRequest<Score> PrepareGetScoreRequest(string leaderboardId, string profileId);
        IRequest<IList<Score>> PrepareGetScoresRequest(ScoreFilteringParameters parameters);
    }

    public interface ILeaderboardRequestFactory
    {
        IRequest<Leaderboard> PrepareGetLeaderboardByNameRequest(string name);
    }

    public interface IExternalDownloadRequestFactory
    {
        IBinaryDownloadRequest PrepareDownloadBinaryRequest(string url);
        IRequest<string> PrepareDownloadTextRequest(string url);
    }

    class AccountRequestFactory : IAccountRequestFactory
    {
        public IRequest<PlayerAccount> PrepareCreateTemporaryAccountRequest(string deviceId) { return new PlayliveRequest<PlayerAccount>(s => s.CreateTemporaryAccount(deviceId)); }
    }

    class OAuthRequestFactory : IOAuthRequestFactory
    {
        public IRequest<IList<AccountOAuth>> PrepareGetAuthenticationsRequest(Criteria criteria) { return new PlayliveRequest<IList<AccountOAuth>>(s => s.GetAuthentications(criteria)); }
    }

    class ProfileRequestFactory : IProfileRequestFactory
    {
        public IRequest<IList<Profile>> PrepareGetProfilesRequest(string accountId)
        {
            var criteria = new ProfileCriteria();
            criteria.SetFieldFilter(ProfileFields.AccountId, accountId);
            return PrepareGetProfilesRequest(criteria);
        }
        public IRequest<IList<Profile>> PrepareGetProfilesRequest(Criteria criteria) { return new PlayliveRequest<IList<Profile>>(s => s.GetProfiles(criteria)); }
        public IRequest<Profile> PrepareGetProfileRequest(string profileId) { return new PlayliveRequest<Profile>(s => s.GetProfile(profileId)); }
        public IRequest<Profile> PrepareCreateProfileRequest(Profile profile) { return new PlayliveRequest<Profile>(s => s.CreateProfile(profile)); }
        public IRequest<bool?> PrepareUpdateProfileRequest(string profileId, Profile profile, string[] propertiesToRemove = null) { return new PlayliveRequest<bool?>(s => s.UpdateProfile(profileId, profile, propertiesToRemove)); }
    }

    class InventoryRequestFactory : IInventoryRequestFactory
    {
        public IRequest<Inventory> PrepareGetInventoryRequest(string profileId) { return new PlayliveRequest<Inventory>(s => s.GetInventory(profileId)); }
        public IRequest<Inventory> PrepareModifyInventoryRequest(ModificationOrder order) { return new PlayliveRequest<Inventory>(s => s.ModifyInventory(order)); }
    }

    class ExchangeRequestFactory : IExchangeRequestFactory
    {
        public IRequest<BuyTransaction> PrepareBuyRequest(BuyOrder order, string idempotencyId) { return new PlayliveRequest<BuyTransaction>(s => s.Buy(order, idempotencyId)); }
    }

    class ItemUpgradeRequestFactory : IItemUpgradeRequestFactory
    {
        public IRequest<ItemUpgrade> PrepareStartUpgradeRequest(UpgradeOrder order, string idempotencyId) { return new PlayliveRequest<ItemUpgrade>(s => s.StartUpgrade(order, idempotencyId)); }
        public IRequest<ItemUpgradeTransaction> PrepareFinishUpgradeRequest(string itemUpgradeId) { return new PlayliveRequest<ItemUpgradeTransaction>(s => s.FinishUpgrade(itemUpgradeId, null)); }
        public IRequest<ItemUpgradeTransaction> PrepareSpeedupUpgradeRequest(string itemUpgradeId, Price speedupFee) { return new PlayliveRequest<ItemUpgradeTransaction>(s => s.FinishUpgrade(itemUpgradeId, speedupFee ?? new Price())); }
        public IRequest<IList<ItemUpgrade>> PrepareGetOngoingItemUpgradesRequest(Criteria criteria) { return new PlayliveRequest<IList<ItemUpgrade>>(s => s.GetOngoingUpgrades(criteria)); }
    }

    class ResourceRequestFactory<T> : IResourceRequestFactory<T> where T : Resource
    {
        public IRequest<IList<T>> PrepareGetResourcesRequest(Criteria criteria) { return new PlayliveRequest<IList<T>>(s => s.GetResources<T>(criteria)); }
        public IRequest<T> PrepareGetResourceByLabelRequest(string label, uint version) { return new PlayliveRequest<T>(s => s.GetResourceByLabel<T>(label, version)); }
    }

    class IAPRequestFactory : IIAPRequestFactory
    {
        readonly string store;
        public IAPRequestFactory(string store) { this.store = store; }
        public IRequest<IAPTransaction> PrepareStartRequest(string profileId, string packageId) { return new PlayliveRequest<IAPTransaction>(s => s.StartIAP(store, profileId, packageId)); }
        public IRequest<IAPTransaction> PrepareBuyRequest(IAPValidationData validationData) { return new PlayliveRequest<IAPTransaction>(s => s.ValidateIAP(store, validationData)); }
    }

    class IAPPurchaseHistoryRequestFactory : IIAPPurchaseHistoryRequestFactory
    {
        public IRequest<IList<IAPTransaction>> PrepareGetPlayersTransactionsRequest(string profileId) { return new PlayliveRequest<IList<IAPTransaction>>(s => s.GetIAPTransactions(profileId)); }
    }

    class MessageRequestFactory : IMessageRequestFactory
    {
        public IRequest<IList<Message>> PrepareGetIncomingMessagesRequest(Criteria criteria) { return new PlayliveRequest<IList<Message>>(s => s.GetMessages(criteria)); }
        public IRequest<Message> PrepareSendMessageRequest(MessageCreation message) { return new PlayliveRequest<Message>(s => s.SendMessage(message)); }
        public IRequest<bool?> PrepareDeleteMessageRequest(string messageId) { return new PlayliveRequest<bool?>(s => s.DeleteMessage(messageId)); }
    }

    class RelationRequestFactory : IRelationRequestFactory
    {
        public IRequest<IList<Relation>> PrepareGetRelationRequest(string relationId, Criteria criteria = null) { return new PlayliveRequest<IList<Relation>>(s => s.GetRelation(relationId, criteria)); }
        public IRequest<Relation> PrepareCreateRelationRequest(RelationCreation relation) { return new PlayliveRequest<Relation>(s => s.CreateRelation(relation)); }
        public IRequest<bool?> PrepareUpdateRelationElementRequest(string relationId, string elementId, RelationUpdate update, string[] propertiesToRemove = null) { return new PlayliveRequest<bool?>(s => s.UpdateRelationElement(relationId, elementId, update, propertiesToRemove)); }
        public IRequest<bool?> PrepareDeleteRelationElementRequest(string relationId, string elementId) { return new PlayliveRequest<bool?>(s => s.DeleteRelationElement(relationId, elementId)); }
    }

    class ClanRequestFactory : IClanRequestFactory
    {
        public IRequest<IList<Clan>> PrepareGetClansRequest(Criteria criteria) { return new PlayliveRequest<IList<Clan>>(s => s.GetClans(criteria)); }
        public IRequest<IList<Clan>> PrepareGetProfileClansRequest(string profileId) { return new PlayliveRequest<IList<Clan>>(s => s.GetProfileClans(profileId)); }
        public IRequest<Clan> PrepareCreateClanRequest(ClanCreation creation) { return new PlayliveRequest<Clan>(s => s.CreateClan(creation)); }
        public IRequest<IList<ClanMember>> PrepareGetClanMembersRequest(string clanId) { return new PlayliveRequest<IList<ClanMember>>(s => s.GetClanMembers(clanId)); }
        public IRequest<bool?> PrepareJoinClanRequest(string clanId, string profileId) { return new PlayliveRequest<bool?>(s => s.JoinClan(clanId, profileId)); }
        public IRequest<bool?> PrepareLeaveClanRequest(string clanId, string profileId) { return new PlayliveRequest<bool?>(s => s.LeaveClan(clanId, profileId, profileId)); }
        public IRequest<bool?> PrepareRemoveClanMemberRequest(string clanId, string profileId) { return new PlayliveRequest<bool?>(s => s.LeaveClan(clanId, profileId, null)); }
        public IRequest<bool?> PrepareChangeOwnerRequest(string clanId, string profileId, string newOwnerProfileId) { return new PlayliveRequest<bool?>(s => s.ChangeClanOwner(clanId, profileId, newOwnerProfileId)); }
    }

    class ClanLeaderboardRequestFactory : IClanLeaderboardRequestFactory
    {
        public IRequest<ClanLeaderboardsConfiguration> PrepareGetClanLeaderboardsConfigurationRequest() { return new PlayliveRequest<ClanLeaderboardsConfiguration>(s => s.GetClanLeaderboardsConfiguration()); }
        public IRequest<IList<ClanScore>> PrepareGetClanScoresRequest(uint limit, uint offset, string clanLeaderboardName) { return new PlayliveRequest<IList<ClanScore>>(s => s.GetClanScores(limit, offset)); }
    }

    class ScoreRequestFactory : IScoreRequestFactory
    {
        public IRequest<Score> PrepareSubmitScoreRequest(string leaderboardId, string profileId, long value) { return new PlayliveRequest<Score>(s => s.SubmitScore(leaderboardId, profileId, value)); }
        public IRequest<Score> PrepareGetScoreRequest(string leaderboardId, string profileId) { return new PlayliveRequest<Score>(s => s.GetScore(leaderboardId, profileId)); }
        public IRequest<IList<Score>> PrepareGetScoresRequest(ScoreFilteringParameters parameters) { return new PlayliveRequest<IList<Score>>(s => s.GetScores(parameters)); }
    }

    class LeaderboardRequestFactory : ILeaderboardRequestFactory
    {
        public IRequest<Leaderboard> PrepareGetLeaderboardByNameRequest(string name) { return new PlayliveRequest<Leaderboard>(s => s.GetLeaderboardByName(name)); }
    }

    class ExternalDownloadRequestFactory : IExternalDownloadRequestFactory
    {
        public IBinaryDownloadRequest PrepareDownloadBinaryRequest(string url) { return new BinaryDownloadRequest(s => s.Download(url)); }
        public IRequest<string> PrepareDownloadTextRequest(string url) { return new PlayliveRequest<string>(s => System.Text.Encoding.UTF8.GetString(s.Download(url)), true); }
    }
}

namespace Selrolor.Playlive.Services.Registry
{
    // The registry's factories, reached by their names alone.
    public static class SessionProvider
    {
        public static Session Session { get { return global::Selrolor.Playlive.Registry.SessionProvider.Session; } }
    }

    public static class ItemResourceRequestFactory
    {
        public static IRequest<IList<Item>> PrepareGetResourcesRequest(Criteria criteria) { return global::Selrolor.Playlive.Registry.ItemResourceRequestFactory.PrepareGetResourcesRequest(criteria); }
    }

    public static class SettingResourceRequestFactory
    {
        public static IRequest<IList<Setting>> PrepareGetResourcesRequest(Criteria criteria) { return global::Selrolor.Playlive.Registry.SettingResourceRequestFactory.PrepareGetResourcesRequest(criteria); }
    }

    public static class ItemUpgradeRequestFactory
    {
        static IItemUpgradeRequestFactory F { get { return global::Selrolor.Playlive.Registry.ItemUpgradeRequestFactory; } }
        public static IRequest<ItemUpgrade> PrepareStartUpgradeRequest(UpgradeOrder order, string idempotencyId) { return F.PrepareStartUpgradeRequest(order, idempotencyId); }
        public static IRequest<ItemUpgradeTransaction> PrepareFinishUpgradeRequest(string itemUpgradeId) { return F.PrepareFinishUpgradeRequest(itemUpgradeId); }
        public static IRequest<ItemUpgradeTransaction> PrepareSpeedupUpgradeRequest(string itemUpgradeId, Price speedupFee) { return F.PrepareSpeedupUpgradeRequest(itemUpgradeId, speedupFee); }
        public static IRequest<IList<ItemUpgrade>> PrepareGetOngoingItemUpgradesRequest(Criteria criteria) { return F.PrepareGetOngoingItemUpgradesRequest(criteria); }
    }

    public static class RelationRequestFactory
    {
        static IRelationRequestFactory F { get { return global::Selrolor.Playlive.Registry.RelationRequestFactory; } }
        public static IRequest<IList<Relation>> PrepareGetRelationRequest(string relationId, Criteria criteria = null) { return F.PrepareGetRelationRequest(relationId, criteria); }
        public static IRequest<Relation> PrepareCreateRelationRequest(RelationCreation relation) { return F.PrepareCreateRelationRequest(relation); }
        public static IRequest<bool?> PrepareUpdateRelationElementRequest(string relationId, string elementId, RelationUpdate update, string[] propertiesToRemove = null) { return F.PrepareUpdateRelationElementRequest(relationId, elementId, update, propertiesToRemove); }
        public static IRequest<bool?> PrepareDeleteRelationElementRequest(string relationId, string elementId) { return F.PrepareDeleteRelationElementRequest(relationId, elementId); }
    }

    public static class MessageRequestFactory
    {
        static IMessageRequestFactory F { get { return global::Selrolor.Playlive.Registry.MessageRequestFactory; } }
        public static IRequest<IList<Message>> PrepareGetIncomingMessagesRequest(Criteria criteria) { return F.PrepareGetIncomingMessagesRequest(criteria); }
        public static IRequest<Message> PrepareSendMessageRequest(MessageCreation message) { return F.PrepareSendMessageRequest(message); }
        public static IRequest<bool?> PrepareDeleteMessageRequest(string messageId) { return F.PrepareDeleteMessageRequest(messageId); }
    }

    public static class ClanRequestFactory
    {
        public static IRequest<IList<Clan>> PrepareGetProfileClansRequest(string profileId) { return global::Selrolor.Playlive.Registry.ClanRequestFactory.PrepareGetProfileClansRequest(profileId); }
    }

    public static class IAPPurchaseHistoryRequestFactory
    {
        public static IRequest<IList<IAPTransaction>> PrepareGetPlayersTransactionsRequest(string profileId) { return global::Selrolor.Playlive.Registry.IAPPurchaseHistoryRequestFactory.PrepareGetPlayersTransactionsRequest(profileId); }
    }
}
