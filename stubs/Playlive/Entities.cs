// Stand-in for the Playlive SDK entities: the data the platform stores and returns (profiles,
// inventories, items and resources, prices, scores, leaderboards, relations, messages, clans, IAP).
using System;
using System.Collections.Generic;

namespace Selrolor.Playlive.Entities
{
    /// <summary>Item label to quantity.</summary>
    public class ItemsCollection : Dictionary<string, uint>
    {
        public ItemsCollection() { }
        public ItemsCollection(IDictionary<string, uint> items) : base(items) { }
    }

    /// <summary>Currency item label to amount.</summary>
    public class Price : Dictionary<string, uint>
    {
        public Price() { }
        public Price(IDictionary<string, uint> amounts) : base(amounts) { }
    }

    public class PlayerAccount
    {
        public string Id;
        public string DeviceId;
        public string Email;
        public string Password;
        public DateTime Created;
    }

    public class Session
    {
        public string Id;
        public string AccountId;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
        public DateTime Created;
    }

    public class AccountOAuth
    {
        public string AccountId;
        public string UserId;
        public string ProviderName;
    }

    public class Profile
    {
        public string Id;
        public string AccountId;
        public string Name;
        public string TemplateLabel;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
        public ItemsCollection Inventory;
        public DateTime? Created;
        public DateTime? Updated;
    }

    public class Inventory
    {
        public string ProfileId;
        public ItemsCollection Items = new ItemsCollection();
    }

    public class ModificationOrder
    {
        public string ProfileId;
        public string IdempotencyId;
        public ItemsCollection ToAdd;
        public ItemsCollection ToRemove;
    }

    /// <summary>Common part of every resource served by the platform (items, settings, files, ...).</summary>
    public abstract class Resource
    {
        public string Id;
        public string Label;
        public string Description;
        public uint Version;
        public string Mimetype;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
        public DateTime Created;
        public DateTime? Updated;
    }

    /// <summary>One way to upgrade an item: what it costs, how long it takes, the full price to skip the wait.</summary>
    public class UpgradePrice
    {
        public Price Price = new Price();
        public Price BaseSpeedupPrice = new Price();
        public uint DurationSeconds;
    }

    public class ItemContent
    {
        public string Name;
        /// <summary>What the item costs in the exchange.</summary>
        public List<Price> Prices = new List<Price>();
        public List<UpgradePrice> UpgradePrices = new List<UpgradePrice>();
        /// <summary>The item an upgrade gives (the item itself when empty).</summary>
        public string UpgradeTarget;
    }

    public class Item : Resource
    {
        public ItemContent Content = new ItemContent();
    }

    public class ItemPackage : Resource
    {
        public ItemsCollection Items = new ItemsCollection();
        public List<Price> Prices = new List<Price>();
    }

    public class SettingContent
    {
        public object Data;
    }

    public class Setting : Resource
    {
        public SettingContent Content = new SettingContent();
    }

    public class CustomResource : Resource
    {
        public object Content;
    }

    public class FileHandler : Resource
    {
        public string Path;
        public string Checksum;
        public long Size;
    }

    public class AddedValue
    {
        public string ItemLabel;
        public uint Quantity;
    }

    public class IAPPackageContent
    {
        public string Store;
        public string StoreId;
        /// <summary>The items a paid purchase grants.</summary>
        public List<AddedValue> AddedValue = new List<AddedValue>();
    }

    public class IAPPackage : Resource
    {
        public IAPPackageContent Content = new IAPPackageContent();
    }

    public class BuyOrder
    {
        public string ProfileId;
        public string PurchasableLabel;
        public Price RequestedPrice;
        public uint Quantity = 1;

        public static BuyOrder CreateItemBuyOrder() { return new BuyOrder(); }
    }

    public class BuyTransaction
    {
        public string Id;
        public string ProfileId;
        public string PurchasableLabel;
        public Price Price;
        public uint Quantity;
        public ItemsCollection AddedItems = new ItemsCollection();
        public ItemsCollection RemovedItems = new ItemsCollection();
        public DateTime Created;
    }

    public class UpgradeOrder
    {
        public string ProfileId;
        public string ItemLabel;
        public UpgradePrice UpgradePrice;
    }

    public class ItemUpgrade
    {
        public string Id;
        public string ProfileId;
        public string ItemLabel;
        public string TargetItemLabel;
        public UpgradePrice UpgradePrice;
        public DateTime StartDate;
        public DateTime EndDate;
    }

    public class ItemUpgradeTransactionProperties
    {
        /// <summary>What finishing early cost (empty when the upgrade ran its time).</summary>
        public Price SpeedupFee = new Price();
    }

    public class ItemUpgradeTransaction
    {
        public string Id;
        public string ItemUpgradeId;
        public string ProfileId;
        public ItemUpgradeTransactionProperties Properties = new ItemUpgradeTransactionProperties();
        public ItemsCollection AddedItems = new ItemsCollection();
        public ItemsCollection RemovedItems = new ItemsCollection();
        public DateTime Created;
    }

    public class IAPFulfillmentReference
    {
        public string PriceReal;
        public string TransactionId;
    }

    public abstract class IAPValidationData
    {
        public IAPFulfillmentReference Fulfillment;
    }

    public class IAPValidationDataGoogle : IAPValidationData
    {
        public string Message;
        public string Signature;

        public IAPValidationDataGoogle(string message, string signature, IAPFulfillmentReference fulfillment)
        {
            Message = message;
            Signature = signature;
            Fulfillment = fulfillment;
        }
    }

    public class IAPValidationDataApple : IAPValidationData
    {
        public string Receipt;

        public IAPValidationDataApple(string receipt, IAPFulfillmentReference fulfillment)
        {
            Receipt = receipt;
            Fulfillment = fulfillment;
        }
    }

    public class IAPTransactionProperties
    {
        public string StoreId;
    }

    public class IAPTransaction
    {
        public IAPTransactionProperties Properties = new IAPTransactionProperties();
        public string Id;
        public string ProfileId;
        public string PackageId;
        public string Store;
        public string Status;
        public string PriceReal;
        public string StoreTransactionId;
        public DateTime? Created;
    }

    public class Leaderboard
    {
        public string Id;
        public string Name;
        public DateTime Created;
    }

    public class Score
    {
        public string Id;
        public string LeaderboardId;
        public string ProfileId;
        public int? Value;
        public int? Rank;
        public Profile Profile;
        public DateTime Created;
        public DateTime Updated;
    }

    public class ClanScore : Score
    {
        public string ClanId;
    }

    public class Relation
    {
        public string RelationId;
        public string ElementId;
        public string RelationType;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
        public DateTime Created;
        public DateTime Updated;
    }

    public class RelationCreation
    {
        public string RelationId;
        public string ElementId;
        public string RelationType;
        public Dictionary<string, object> Properties;
    }

    public class RelationUpdate
    {
        public Dictionary<string, object> Properties;
    }

    public enum MessageDeliveryModes
    {
        Message,
        Notification
    }

    public class MessageCreation
    {
        public string SenderProfileId;
        public string Destination;
        public string Body;
        public MessageDeliveryModes DeliveryMode;
        public Dictionary<string, object> Properties;
        public DateTime? Expires;
    }

    public class Message
    {
        public string Id;
        public string SenderProfileId;
        public string Destination;
        public string Body;
        public MessageDeliveryModes DeliveryMode;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
        public DateTime Created;
        public DateTime? Expires;
    }

    public class ClanCreation
    {
        public string OwnerProfileId;
        public string Name;
        public string Tag;
        public string Description;
        public bool IsOpen;
        public Dictionary<string, object> Properties;

        public ClanCreation(string ownerProfileId, string name, string tag, string description, bool isOpen)
        {
            OwnerProfileId = ownerProfileId;
            Name = name;
            Tag = tag;
            Description = description;
            IsOpen = isOpen;
        }
    }

    public class Clan
    {
        public string Id;
        public string Name;
        public string Tag;
        public string Description;
        public bool IsOpen;
        public int MembersCount;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();
        public DateTime Created;
        public DateTime Updated;
    }

    /// <summary>A clan member's role; "owner" or "member".</summary>
    public class ClanRole
    {
        public string Value;
        public ClanRole(string value) { Value = value; }
        public override string ToString() { return Value; }
    }

    public class ClanMember
    {
        public string ClanId;
        public string ProfileId;
        public ClanRole Role;
        public DateTime Joined;
    }
}

namespace Selrolor.Playlive.Entities
{
    /// <summary>How clan leaderboards are set up; kept as the setting's content.</summary>
    public class ClanLeaderboardsConfiguration
    {
        public object Content;

        public static ClanLeaderboardsConfiguration FromSetting(Setting setting)
        {
            return new ClanLeaderboardsConfiguration { Content = setting == null ? null : setting.Content };
        }
    }
}

namespace Selrolor.Playlive.Entities
{
    /// <summary>Rewards for the ranks RankRangeStart..RankRangeEnd of a leaderboard.</summary>
    public class RewardConfiguration
    {
        public uint RankRangeStart;
        public uint RankRangeEnd;
        public ItemsCollection Rewards = new ItemsCollection();
    }

    /// <summary>A league: the rating from which players belong to it and its season rewards.</summary>
    public class League
    {
        public string Name;
        public int MinRating;
        public List<RewardConfiguration> Rewards = new List<RewardConfiguration>();
    }

    /// <summary>A league season's leaderboard, which closes at Expires.</summary>
    public class LeagueLeaderboard : Leaderboard
    {
        public DateTime Expires;
    }
}
