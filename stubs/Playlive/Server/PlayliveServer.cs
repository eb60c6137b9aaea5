// Stand-in for the Playlive platform server: in process, no network. Accounts and sessions,
// profiles, inventories, exchange, item upgrades, messages, relations, clans, scores and
// leaderboards, IAP validation (unpaid unless the billing stand-in issued the receipt as paid) and
// resources served from data/. State is kept in memory and saved to a JSON file under
// Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;

namespace Selrolor.Playlive.Server
{
    public partial class PlayliveServer
    {
        public const string StateFileName = "playlive_server.json";

        class State
        {
            public long NextId = 1;
            public List<PlayerAccount> Accounts = new List<PlayerAccount>();
            public List<Session> Sessions = new List<Session>();
            public List<AccountOAuth> OAuths = new List<AccountOAuth>();
            public List<Profile> Profiles = new List<Profile>();
            public Dictionary<string, ItemsCollection> Inventories = new Dictionary<string, ItemsCollection>();
            public List<BuyTransaction> BuyTransactions = new List<BuyTransaction>();
            public List<ItemUpgrade> Upgrades = new List<ItemUpgrade>();
            public List<ItemUpgradeTransaction> UpgradeTransactions = new List<ItemUpgradeTransaction>();
            public List<IAPTransaction> IAPTransactions = new List<IAPTransaction>();
            public List<Message> Messages = new List<Message>();
            public List<Relation> Relations = new List<Relation>();
            public List<Clan> Clans = new List<Clan>();
            public List<ClanMember> ClanMembers = new List<ClanMember>();
            public List<Leaderboard> Leaderboards = new List<Leaderboard>();
            public List<Score> Scores = new List<Score>();
            /// <summary>Idempotency id to the JSON of the answer first given.</summary>
            public Dictionary<string, string> Idempotent = new Dictionary<string, string>();
        }

        static PlayliveServer current;
        readonly string statePath;
        State state;
        bool dirty;

        /// <summary>The server whose state lives under the current Application.persistentDataPath.</summary>
        public static PlayliveServer Current
        {
            get
            {
                string path = Path.Combine(UnityEngine.Application.persistentDataPath, StateFileName);
                if (current == null || current.statePath != path)
                    current = new PlayliveServer(path);
                return current;
            }
        }

        PlayliveServer(string statePath)
        {
            this.statePath = statePath;
            state = File.Exists(statePath) ? PlainJson.Deserialize<State>(File.ReadAllText(statePath)) : new State();
        }

        /// <summary>Runs one call: arguments and answers cross as copies, as over a wire; changes are saved.</summary>
        public T Handle<T>(Func<PlayliveServer, T> call)
        {
            lock (this)
            {
                try
                {
                    return PlainJson.Copy(call(this));
                }
                finally
                {
                    if (dirty)
                    {
                        dirty = false;
                        Directory.CreateDirectory(Path.GetDirectoryName(statePath));
                        File.WriteAllText(statePath, PlainJson.Serialize(state));
                    }
                }
            }
        }

        TimeSpan passed;

        DateTime Now { get { return DateTime.UtcNow + passed; } }

        /// <summary>Time passes on the server's clock: a test's own call (the machine's clock can't be moved).</summary>
        public void PassTime(TimeSpan time)
        {
            passed += time;
        }

        string NewId()
        {
            dirty = true;
            return Guid.NewGuid().ToString("N").Substring(0, 8) + (state.NextId++).ToString("D8");
        }

        void Changed() { dirty = true; }

        /// <summary>The account of the caller's session.</summary>
        PlayerAccount Caller()
        {
            Session session = global::Selrolor.Playlive.Registry.SessionProvider.Session;
            Session known = session == null ? null : state.Sessions.Find(s => s.Id == session.Id);
            PlayerAccount account = known == null ? null : state.Accounts.Find(a => a.Id == known.AccountId);
            if (account == null)
                throw new IllegalAccessException("No valid session");
            return account;
        }

        Profile FindProfile(string profileId)
        {
            Profile p = state.Profiles.Find(x => x.Id == profileId);
            if (p == null) throw new UndefinedObjectException("Profile " + profileId + " does not exist");
            return p;
        }

        ItemsCollection InventoryOf(string profileId)
        {
            FindProfile(profileId);
            if (!state.Inventories.TryGetValue(profileId, out ItemsCollection items))
                state.Inventories[profileId] = items = new ItemsCollection();
            return items;
        }

        /// <summary>Answers a repeated idempotency id with the first answer; otherwise runs the change.</summary>
        T Once<T>(string idempotencyId, Func<T> change)
        {
            if (!string.IsNullOrEmpty(idempotencyId) && state.Idempotent.TryGetValue(idempotencyId, out string answer))
                return PlainJson.Deserialize<T>(answer);
            T result = change();
            if (!string.IsNullOrEmpty(idempotencyId))
            {
                state.Idempotent[idempotencyId] = PlainJson.Serialize(result);
                Changed();
            }
            return result;
        }

        static bool HasAll(ItemsCollection inventory, IDictionary<string, uint> amounts, uint times = 1)
        {
            foreach (var a in amounts)
                if (!inventory.TryGetValue(a.Key, out uint have) || have < (ulong)a.Value * times) return false;
            return true;
        }

        static void Take(ItemsCollection inventory, IDictionary<string, uint> amounts, ItemsCollection record, uint times = 1)
        {
            foreach (var a in amounts)
            {
                uint n = a.Value * times;
                if ((inventory[a.Key] -= n) == 0 && !a.Key.StartsWith("C_")) inventory.Remove(a.Key); // a currency (C_...) stays, at 0
                record[a.Key] = (record.TryGetValue(a.Key, out uint r) ? r : 0) + n;
            }
        }

        static void Give(ItemsCollection inventory, IDictionary<string, uint> amounts, ItemsCollection record, uint times = 1)
        {
            foreach (var a in amounts)
            {
                uint n = a.Value * times;
                inventory[a.Key] = (inventory.TryGetValue(a.Key, out uint have) ? have : 0) + n;
                if (record != null) record[a.Key] = (record.TryGetValue(a.Key, out uint r) ? r : 0) + n;
            }
        }

        #region accounts and sessions

        /// <summary>A device's guest account: the first call creates it, later calls from the same device find it.</summary>
        public PlayerAccount CreateTemporaryAccount(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId)) throw new InvalidArgumentException("deviceId", deviceId, "A device id is needed");
            PlayerAccount account = state.Accounts.Find(a => a.DeviceId == deviceId);
            if (account == null)
            {
                account = new PlayerAccount { Id = NewId(), DeviceId = deviceId, Created = Now };
                account.Email = "guest-" + account.Id + "@device.local";
                account.Password = Guid.NewGuid().ToString("N");
                state.Accounts.Add(account);
                Changed();
            }
            return account;
        }

        /// <summary>With the social user that is signed in on the device and linked to the account, the session carries the provider.</summary>
        public Session Login(string email, string password, MobileOAuthLoginData oauth = null)
        {
            PlayerAccount account = state.Accounts.Find(a => a.Email == email);
            if (account == null) throw new UndefinedObjectException("No account for " + email);
            if (account.Password != password) throw new IllegalAccessException("Wrong password");
            bool linked = oauth != null && state.OAuths.Exists(o => o.AccountId == account.Id && o.ProviderName == oauth.Provider.Value && o.UserId == oauth.UserId);
            return NewSession(account, linked ? oauth.Provider.Value : null, linked ? oauth.AccessToken : null);
        }

        public IList<AccountOAuth> GetAuthentications(Criteria criteria)
        {
            return (criteria ?? new Criteria()).Apply(state.OAuths, (o, f) =>
                f == "user_id" ? o.UserId : f == "provider_name" ? o.ProviderName : f == "account_id" ? (object)o.AccountId : null, o => null);
        }

        #endregion

        #region profiles and inventories

        static object ProfileField(Profile p, string field)
        {
            switch (field)
            {
                case "id": return p.Id;
                case "account_id": return p.AccountId;
                case "name": return p.Name;
                case "created": return p.Created;
                case "updated": return p.Updated;
                default: return null;
            }
        }

        public IList<Profile> GetProfiles(Criteria criteria)
        {
            Caller();
            List<Profile> found = (criteria ?? new Criteria()).Apply(state.Profiles, ProfileField, p => p.Properties);
            bool inventories = !(criteria is ProfileCriteria pc) || pc.IncludeInventories;
            return found.Select(p => WithInventory(p, inventories)).ToList();
        }

        Profile WithInventory(Profile p, bool include)
        {
            Profile copy = PlainJson.Copy(p);
            copy.Inventory = include && state.Inventories.TryGetValue(p.Id, out ItemsCollection items) ? new ItemsCollection(items) : null;
            return copy;
        }

        public Profile GetProfile(string profileId)
        {
            Caller();
            return WithInventory(FindProfile(profileId), true);
        }

        /// <summary>
        /// Creates a profile from what the client sends, for the caller's account. A template named by
        /// TemplateLabel (a JSON resource in data/ with "properties" and "inventory") gives its starting values.
        /// </summary>
        public Profile CreateProfile(Profile sent)
        {
            PlayerAccount account = Caller();
            if (sent == null) throw new InvalidArgumentException("profile", null, "No profile sent");
            if (sent.AccountId != null && sent.AccountId != account.Id)
                throw new IllegalAccessException("A profile can only be created for the session's account");
            var profile = new Profile
            {
                Id = NewId(),
                AccountId = account.Id,
                Name = sent.Name,
                TemplateLabel = sent.TemplateLabel,
                Properties = new Dictionary<string, object>(),
                Created = Now,
                Updated = Now
            };
            var inventory = new ItemsCollection();
            if (!string.IsNullOrEmpty(sent.TemplateLabel) && Data.FindJson(sent.TemplateLabel) is Dictionary<string, object> template)
            {
                if (template.TryGetValue("properties", out object props) && props is Dictionary<string, object> pd)
                    foreach (var kv in pd) profile.Properties[kv.Key] = PlainJson.Copy(kv.Value);
                if (template.TryGetValue("inventory", out object inv) && inv is Dictionary<string, object> id)
                    foreach (var kv in id) inventory[kv.Key] = Convert.ToUInt32(kv.Value);
            }
            if (sent.Properties != null)
                foreach (var kv in sent.Properties) profile.Properties[kv.Key] = PlainJson.Copy(kv.Value);
            state.Profiles.Add(profile);
            state.Inventories[profile.Id] = inventory;
            Changed();
            return WithInventory(profile, true);
        }

        /// <summary>Merges the sent name and properties into the stored profile; listed properties are removed.</summary>
        public bool? UpdateProfile(string profileId, Profile sent, string[] propertiesToRemove)
        {
            Caller();
            Profile profile = FindProfile(profileId);
            if (sent != null)
            {
                if (!string.IsNullOrEmpty(sent.Name)) profile.Name = sent.Name;
                if (sent.Properties != null)
                    foreach (var kv in sent.Properties) profile.Properties[kv.Key] = PlainJson.Copy(kv.Value);
            }
            if (propertiesToRemove != null)
                foreach (string key in propertiesToRemove) profile.Properties.Remove(key);
            profile.Updated = Now;
            Changed();
            return true;
        }

        public Inventory GetInventory(string profileId)
        {
            Caller();
            return new Inventory { ProfileId = profileId, Items = new ItemsCollection(InventoryOf(profileId)) };
        }

        /// <summary>Grants ToAdd and takes ToRemove; refused as a whole when the profile lacks anything to take.</summary>
        public Inventory ModifyInventory(ModificationOrder order)
        {
            Caller();
            if (order == null || string.IsNullOrEmpty(order.ProfileId)) throw new InvalidArgumentException("order", null, "No profile given");
            return Once(order.IdempotencyId, () =>
            {
                ItemsCollection inventory = InventoryOf(order.ProfileId);
                if (order.ToRemove != null && !HasAll(inventory, order.ToRemove))
                    throw new InvalidOperationException("Not enough items to remove");
                if (order.ToRemove != null) Take(inventory, order.ToRemove, new ItemsCollection());
                if (order.ToAdd != null) Give(inventory, order.ToAdd, null);
                Changed();
                return new Inventory { ProfileId = order.ProfileId, Items = new ItemsCollection(inventory) };
            });
        }

        #endregion

        #region exchange and item upgrades

        /// <summary>
        /// Buys an item or item package with in-game currency: the price must be one the resource
        /// offers, its currencies are taken and the bought items given. Refused when the profile
        /// lacks the currency.
        /// </summary>
        public BuyTransaction Buy(BuyOrder order, string idempotencyId)
        {
            Caller();
            if (order == null || order.RequestedPrice == null) throw new InvalidArgumentException("order", null, "An order with a price is needed");
            return Once(idempotencyId, () =>
            {
                uint quantity = Math.Max(1u, order.Quantity);
                ItemsCollection inventory = InventoryOf(order.ProfileId);
                ItemsCollection bought;
                List<Price> prices;
                Item item = Data.Resources<Item>().Find(i => i.Label == order.PurchasableLabel);
                ItemPackage package = item == null ? Data.Resources<ItemPackage>().Find(p => p.Label == order.PurchasableLabel) : null;
                if (item != null) { bought = new ItemsCollection { { item.Label, 1 } }; prices = item.Content.Prices; }
                else if (package != null) { bought = package.Items; prices = package.Prices; }
                else throw new UndefinedObjectException("Nothing to buy is labelled " + order.PurchasableLabel);
                if (prices.Count > 0 && !prices.Any(p => SamePrice(p, order.RequestedPrice)))
                    throw new InvalidArgumentException("RequestedPrice", null, "Not a price of " + order.PurchasableLabel);
                if (!HasAll(inventory, order.RequestedPrice, quantity))
                    throw new InvalidOperationException("Not enough currency to buy " + order.PurchasableLabel);
                var transaction = new BuyTransaction
                {
                    Id = NewId(), ProfileId = order.ProfileId, PurchasableLabel = order.PurchasableLabel,
                    Price = new Price(order.RequestedPrice), Quantity = quantity, Created = Now
                };
                Take(inventory, order.RequestedPrice, transaction.RemovedItems, quantity);
                Give(inventory, bought, transaction.AddedItems, quantity);
                state.BuyTransactions.Add(transaction);
                Changed();
                return transaction;
            });
        }

        static bool SamePrice(Price a, Price b)
        {
            return a.Count == b.Count && a.All(kv => b.TryGetValue(kv.Key, out uint v) && v == kv.Value);
        }

        /// <summary>Starts upgrading an owned item: the upgrade price is taken now, the target item given when it finishes.</summary>
        public ItemUpgrade StartUpgrade(UpgradeOrder order, string idempotencyId)
        {
            Caller();
            return Once(idempotencyId, () =>
            {
                Item item = Data.Resources<Item>().Find(i => i.Label == order.ItemLabel);
                if (item == null) throw new UndefinedObjectException("No item labelled " + order.ItemLabel);
                UpgradePrice offer = order.UpgradePrice == null ? null : item.Content.UpgradePrices.Find(p => SamePrice(p.Price, order.UpgradePrice.Price));
                if (offer == null)
                    throw new InvalidArgumentException("UpgradePrice", null, "Not an upgrade price of " + order.ItemLabel);
                Price price = offer.Price;
                ItemsCollection inventory = InventoryOf(order.ProfileId);
                if (!HasAll(inventory, price))
                    throw new InvalidOperationException("Not enough currency to upgrade " + order.ItemLabel);
                Take(inventory, price, new ItemsCollection());
                var upgrade = new ItemUpgrade
                {
                    Id = NewId(), ProfileId = order.ProfileId, ItemLabel = item.Label,
                    TargetItemLabel = string.IsNullOrEmpty(item.Content.UpgradeTarget) ? item.Label : item.Content.UpgradeTarget,
                    // In local time, the basis of the game's clock (ServerTime.Now) that it compares them with.
                    UpgradePrice = offer, StartDate = Now.ToLocalTime(), EndDate = Now.AddSeconds(offer.DurationSeconds).ToLocalTime()
                };
                state.Upgrades.Add(upgrade);
                Changed();
                return upgrade;
            });
        }

        /// <summary>Finishes an upgrade: when its time is up, or at once for a speed-up fee (taken from the inventory).</summary>
        public ItemUpgradeTransaction FinishUpgrade(string upgradeId, Price speedupFee)
        {
            Caller();
            ItemUpgrade upgrade = state.Upgrades.Find(u => u.Id == upgradeId);
            if (upgrade == null) throw new InvalidOperationException("No ongoing upgrade " + upgradeId);
            ItemsCollection inventory = InventoryOf(upgrade.ProfileId);
            var transaction = new ItemUpgradeTransaction { Id = NewId(), ItemUpgradeId = upgrade.Id, ProfileId = upgrade.ProfileId, Created = Now };
            if (speedupFee == null)
            {
                // The game's countdown shows whole seconds and offers the claim at 0: the last second is let through.
                if (Now.AddSeconds(1) <= upgrade.EndDate.ToUniversalTime()) throw new InvalidOperationException("The upgrade is not finished yet");
            }
            else
            {
                if (!HasAll(inventory, speedupFee)) throw new InvalidOperationException("Not enough currency to speed up");
                Take(inventory, speedupFee, transaction.RemovedItems);
                transaction.Properties.SpeedupFee = new Price(speedupFee);
            }
            Give(inventory, new ItemsCollection { { upgrade.TargetItemLabel, 1 } }, transaction.AddedItems);
            state.Upgrades.Remove(upgrade);
            state.UpgradeTransactions.Add(transaction);
            Changed();
            return transaction;
        }

        public IList<ItemUpgrade> GetOngoingUpgrades(Criteria criteria)
        {
            Caller();
            return (criteria ?? new Criteria()).Apply(state.Upgrades,
                (u, f) => f == "id" ? u.Id : f == "profile_id" ? u.ProfileId : null, u => null);
        }

        #endregion

        #region IAP

        public IAPTransaction StartIAP(string store, string profileId, string packageId)
        {
            Caller();
            FindProfile(profileId);
            IAPPackage package = Data.Resources<IAPPackage>().Find(p => p.Id == packageId || p.Label == packageId);
            if (package == null) throw new UndefinedObjectException("No IAP package " + packageId);
            var transaction = new IAPTransaction { Id = NewId(), ProfileId = profileId, PackageId = package.Id, Store = store, Status = "started", Created = Now };
            transaction.Properties.StoreId = package.Content.StoreId;
            state.IAPTransactions.Add(transaction);
            Changed();
            return transaction;
        }

        /// <summary>Receipt validation: a receipt that the billing stand-in issued as paid is accepted once and grants the
        /// package's content; every other receipt is unpaid and refused.</summary>
        public IAPTransaction ValidateIAP(string store, IAPValidationData data)
        {
            Caller();
            IAPTransaction transaction = data == null || data.Fulfillment == null ? null
                : state.IAPTransactions.Find(t => t.Id == data.Fulfillment.TransactionId || t.StoreTransactionId == data.Fulfillment.TransactionId);
            if (transaction != null)
            {
                transaction.PriceReal = data.Fulfillment.PriceReal;
                if (data is IAPValidationDataGoogle google && UnityEngine.Purchasing.StandInStore.PaidReceipts.Remove(google.Message))
                {
                    transaction.Status = "successful";
                    IAPPackage package = Data.Resources<IAPPackage>().Find(p => p.Id == transaction.PackageId);
                    Give(InventoryOf(transaction.ProfileId), package.Content.AddedValue.ToDictionary(v => v.ItemLabel, v => v.Quantity), null);
                    Changed();
                    return transaction;
                }
                transaction.Status = data.Fulfillment.PriceReal == "to_invalidate" ? "invalidated" : "rejected";
                Changed();
            }
            throw new InvalidOperationException("The " + store + " purchase is not paid");
        }

        public IList<IAPTransaction> GetIAPTransactions(string profileId)
        {
            Caller();
            return state.IAPTransactions.Where(t => t.ProfileId == profileId).ToList();
        }

        #endregion

        #region messages and relations

        public IList<Message> GetMessages(Criteria criteria)
        {
            Caller();
            if (state.Messages.RemoveAll(m => m.Expires.HasValue && m.Expires.Value < Now) > 0) Changed();
            return (criteria ?? new Criteria()).Apply(state.Messages, (m, f) =>
                f == "id" ? m.Id : f == "destination" ? m.Destination : f == "sender_profile_id" ? m.SenderProfileId : f == "created" ? (object)m.Created : null,
                m => m.Properties);
        }

        public Message SendMessage(MessageCreation sent)
        {
            Caller();
            if (sent == null || string.IsNullOrEmpty(sent.Destination)) throw new InvalidArgumentException("Destination", null, "A message needs a destination");
            var message = new Message
            {
                Id = NewId(), SenderProfileId = sent.SenderProfileId, Destination = sent.Destination, Body = sent.Body,
                DeliveryMode = sent.DeliveryMode, Properties = PlainJson.Copy(sent.Properties) ?? new Dictionary<string, object>(), Created = Now, Expires = sent.Expires
            };
            state.Messages.Add(message);
            Changed();
            return message;
        }

        public bool? DeleteMessage(string messageId)
        {
            Caller();
            if (state.Messages.RemoveAll(m => m.Id == messageId) == 0) throw new UndefinedObjectException("No message " + messageId);
            Changed();
            return true;
        }

        public IList<Relation> GetRelation(string relationId, Criteria criteria)
        {
            Caller();
            List<Relation> elements = state.Relations.Where(r => r.RelationId == relationId).ToList();
            if (elements.Count == 0) throw new UndefinedObjectException("No relation " + relationId);
            return (criteria ?? new Criteria()).Apply(elements, (r, f) =>
                f == "id" || f == "element_id" ? r.ElementId : f == "relation_type" ? r.RelationType : f == "created" ? (object)r.Created : null,
                r => r.Properties);
        }

        /// <summary>Adds an element to a relation; without a RelationId a new relation is made.</summary>
        public Relation CreateRelation(RelationCreation sent)
        {
            Caller();
            string relationId = string.IsNullOrEmpty(sent.RelationId) ? NewId() : sent.RelationId;
            if (!string.IsNullOrEmpty(sent.RelationId) && !state.Relations.Any(r => r.RelationId == relationId))
                throw new UndefinedObjectException("No relation " + relationId);
            if (state.Relations.Any(r => r.RelationId == relationId && r.ElementId == sent.ElementId))
                throw new InvalidOperationException("The relation already holds element " + sent.ElementId);
            var relation = new Relation
            {
                RelationId = relationId, ElementId = sent.ElementId, RelationType = sent.RelationType,
                Properties = PlainJson.Copy(sent.Properties) ?? new Dictionary<string, object>(), Created = Now, Updated = Now
            };
            state.Relations.Add(relation);
            Changed();
            return relation;
        }

        Relation FindElement(string relationId, string elementId)
        {
            Relation r = state.Relations.Find(x => x.RelationId == relationId && x.ElementId == elementId);
            if (r == null) throw new UndefinedObjectException("No element " + elementId + " in relation " + relationId);
            return r;
        }

        public bool? UpdateRelationElement(string relationId, string elementId, RelationUpdate update, string[] propertiesToRemove)
        {
            Caller();
            Relation r = FindElement(relationId, elementId);
            if (update != null && update.Properties != null)
                foreach (var kv in update.Properties) r.Properties[kv.Key] = PlainJson.Copy(kv.Value);
            if (propertiesToRemove != null)
                foreach (string key in propertiesToRemove) r.Properties.Remove(key);
            r.Updated = Now;
            Changed();
            return true;
        }

        public bool? DeleteRelationElement(string relationId, string elementId)
        {
            Caller();
            state.Relations.Remove(FindElement(relationId, elementId));
            Changed();
            return true;
        }

        #endregion

        #region clans

        Clan FindClan(string clanId)
        {
            Clan clan = state.Clans.Find(c => c.Id == clanId);
            if (clan == null) throw new UndefinedObjectException("No clan " + clanId);
            return clan;
        }

        public IList<Clan> GetClans(Criteria criteria)
        {
            Caller();
            return (criteria ?? new Criteria()).Apply(state.Clans, (c, f) =>
                f == "id" ? c.Id : f == "name" ? c.Name : f == "members_count" ? (object)c.MembersCount : f == "created" ? (object)c.Created : null,
                c => c.Properties);
        }

        public IList<Clan> GetProfileClans(string profileId)
        {
            Caller();
            return state.ClanMembers.Where(m => m.ProfileId == profileId).Select(m => FindClan(m.ClanId)).ToList();
        }

        public Clan CreateClan(ClanCreation sent)
        {
            Caller();
            FindProfile(sent.OwnerProfileId);
            if (state.ClanMembers.Any(m => m.ProfileId == sent.OwnerProfileId))
                throw new InvalidOperationException("The profile is already in a clan");
            if (string.IsNullOrEmpty(sent.Name) || state.Clans.Any(c => string.Equals(c.Name, sent.Name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidArgumentException("Name", sent.Name, "The clan name is empty or taken");
            var clan = new Clan
            {
                Id = NewId(), Name = sent.Name, Tag = sent.Tag, Description = sent.Description, IsOpen = sent.IsOpen,
                Properties = PlainJson.Copy(sent.Properties) ?? new Dictionary<string, object>(), MembersCount = 1, Created = Now, Updated = Now
            };
            state.Clans.Add(clan);
            state.ClanMembers.Add(new ClanMember { ClanId = clan.Id, ProfileId = sent.OwnerProfileId, Role = new ClanRole("owner"), Joined = Now });
            Changed();
            return clan;
        }

        public IList<ClanMember> GetClanMembers(string clanId)
        {
            Caller();
            FindClan(clanId);
            return state.ClanMembers.Where(m => m.ClanId == clanId).ToList();
        }

        public bool? JoinClan(string clanId, string profileId)
        {
            Caller();
            Clan clan = FindClan(clanId);
            FindProfile(profileId);
            if (state.ClanMembers.Any(m => m.ProfileId == profileId))
                throw new InvalidOperationException("The profile is already in a clan");
            state.ClanMembers.Add(new ClanMember { ClanId = clanId, ProfileId = profileId, Role = new ClanRole("member"), Joined = Now });
            clan.MembersCount++;
            clan.Updated = Now;
            Changed();
            return true;
        }

        /// <summary>
        /// A member leaves (or is removed). An owner who leaves hands the clan to the longest-standing
        /// member; the last one to leave closes the clan.
        /// </summary>
        public bool? LeaveClan(string clanId, string profileId, string actingProfileId)
        {
            Caller();
            Clan clan = FindClan(clanId);
            ClanMember member = state.ClanMembers.Find(m => m.ClanId == clanId && m.ProfileId == profileId);
            if (member == null) throw new UndefinedObjectException("The profile is not in clan " + clanId);
            state.ClanMembers.Remove(member);
            clan.MembersCount--;
            clan.Updated = Now;
            List<ClanMember> rest = state.ClanMembers.Where(m => m.ClanId == clanId).OrderBy(m => m.Joined).ToList();
            if (rest.Count == 0)
            {
                state.Clans.Remove(clan);
                state.Scores.RemoveAll(s => s.LeaderboardId == clanId);
            }
            else if (member.Role.Value == "owner" && !rest.Any(m => m.Role.Value == "owner"))
                rest[0].Role = new ClanRole("owner");
            state.Scores.RemoveAll(s => s.LeaderboardId == clanId && s.ProfileId == profileId);
            Changed();
            return true;
        }

        public bool? ChangeClanOwner(string clanId, string profileId, string newOwnerProfileId)
        {
            Caller();
            FindClan(clanId);
            ClanMember owner = state.ClanMembers.Find(m => m.ClanId == clanId && m.ProfileId == profileId);
            ClanMember next = state.ClanMembers.Find(m => m.ClanId == clanId && m.ProfileId == newOwnerProfileId);
            if (owner == null || owner.Role.Value != "owner") throw new IllegalAccessException("Only the owner can hand the clan over");
            if (next == null) throw new UndefinedObjectException("The new owner is not in the clan");
            owner.Role = new ClanRole("member");
            next.Role = new ClanRole("owner");
            Changed();
            return true;
        }

        public ClanLeaderboardsConfiguration GetClanLeaderboardsConfiguration()
        {
            Caller();
            Setting setting = Data.Resources<Setting>().Find(s => s.Label == "CLAN_LEADERBOARDS_CONFIGURATION");
            return setting != null ? ClanLeaderboardsConfiguration.FromSetting(setting) : new ClanLeaderboardsConfiguration();
        }

        /// <summary>Clans ranked by the sum of their members' scores on the clan's own leaderboard.</summary>
        public IList<ClanScore> GetClanScores(uint limit, uint offset)
        {
            Caller();
            var scores = state.Clans.Select(c => new ClanScore
            {
                ClanId = c.Id, LeaderboardId = c.Id, ProfileId = c.Id,
                Value = state.Scores.Where(s => s.LeaderboardId == c.Id).Sum(s => s.Value), Updated = c.Updated
            }).OrderByDescending(s => s.Value).ToList();
            for (int i = 0; i < scores.Count; i++) scores[i].Rank = i + 1;
            IEnumerable<ClanScore> page = scores.Skip((int)offset);
            return (limit > 0 ? page.Take((int)limit) : page).ToList();
        }

        #endregion

        #region scores and leaderboards

        /// <summary>Leaderboards are made on first use of a name.</summary>
        public Leaderboard GetLeaderboardByName(string name)
        {
            Caller();
            if (string.IsNullOrEmpty(name)) throw new InvalidArgumentException("name", name, "A leaderboard needs a name");
            Leaderboard lb = state.Leaderboards.Find(l => l.Name == name);
            if (lb == null)
            {
                lb = new Leaderboard { Id = NewId(), Name = name, Created = Now };
                state.Leaderboards.Add(lb);
                Changed();
            }
            return lb;
        }

        /// <summary>Keeps one score per profile and leaderboard (clan leaderboards use the clan's id); a new value replaces the old.</summary>
        public Score SubmitScore(string leaderboardId, string profileId, long value)
        {
            Caller();
            FindProfile(profileId);
            if (!state.Leaderboards.Any(l => l.Id == leaderboardId) && !state.Clans.Any(c => c.Id == leaderboardId))
                throw new UndefinedObjectException("No leaderboard " + leaderboardId);
            Score score = state.Scores.Find(s => s.LeaderboardId == leaderboardId && s.ProfileId == profileId);
            if (score == null)
            {
                score = new Score { Id = NewId(), LeaderboardId = leaderboardId, ProfileId = profileId, Created = Now };
                state.Scores.Add(score);
            }
            score.Value = (int)value;
            score.Updated = Now;
            Changed();
            return Ranked(leaderboardId, null).Find(s => s.ProfileId == profileId);
        }

        List<Score> Ranked(string leaderboardId, IList<string> profileData)
        {
            List<Score> ranked = state.Scores.Where(s => s.LeaderboardId == leaderboardId)
                .OrderByDescending(s => s.Value).ThenBy(s => s.Updated).Select(PlainJson.Copy).ToList();
            for (int i = 0; i < ranked.Count; i++)
            {
                ranked[i].Rank = i + 1;
                Profile p = state.Profiles.Find(x => x.Id == ranked[i].ProfileId);
                if (p != null)
                {
                    var shown = new Profile { Id = p.Id, Name = p.Name, Properties = new Dictionary<string, object>() };
                    foreach (var kv in p.Properties)
                        if (profileData == null || profileData.Contains(kv.Key)) shown.Properties[kv.Key] = kv.Value;
                    ranked[i].Profile = shown;
                }
            }
            return ranked;
        }

        public Score GetScore(string leaderboardId, string profileId)
        {
            Caller();
            Score score = Ranked(leaderboardId, null).Find(s => s.ProfileId == profileId);
            if (score == null) throw new UndefinedObjectException("No score of " + profileId + " on " + leaderboardId);
            return score;
        }

        public IList<Score> GetScores(ScoreFilteringParameters parameters)
        {
            Caller();
            IEnumerable<Score> page = Ranked(parameters.LeaderboardId, parameters.WithProfileData).Skip((int)parameters.Offset);
            return (parameters.Limit > 0 ? page.Take((int)parameters.Limit) : page).ToList();
        }

        #endregion

        public MaintenanceInfo GetMaintenanceInfo()
        {
            // No maintenance is planned on this server.
            return new MaintenanceInfo { StartTime = DateTime.MinValue, EndTime = DateTime.MinValue };
        }
    }
}
