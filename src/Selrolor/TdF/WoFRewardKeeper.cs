/*
 * Stores a pending wheel-of-fortune reward and its configuration as two JSON strings in
 * PlayerProfile properties so they can be read back later. Save serializes both and Clear writes
 * empty strings; each then calls UpdateProfile with the caller's callbacks. The getters return
 * null when a property is empty or when decoding finds no valid data. The configuration JSON holds
 * "price" plus one entry per reward, keyed by the reward's order, and each entry's value is itself
 * a serialized JSON string. Decoded rewards are always WoFRewardTdF instances, kept only if order,
 * quantity and probability are positive and the name is non-empty.
 */
using Selrolor.WheelOfFortune;
using System.Collections.Generic;
using static Helpers;
using TdF.ResourcesManagement;
using TdF.Player;

namespace Selrolor.TdF
{
	internal class WoFRewardKeeper: IRewardKeeper
	{
        private const string PENDING_REWARD_ORDER_PROPERTY_NAME = "WoFPendingReward";
        private const string PENDING_CONFIGURATION_PROPERTY_NAME = "WoFPendingConfig";

        public WoFRewardKeeper() {
		}

        #region IRewardKeeper implementation
        public void ClearPendingReward(System.Action onSaveSuccess, System.Action onSaveFailure)
        {
            // An empty string makes both getters return null because of their IsNullOrEmpty
            // checks.
            PlayerProfile.Instance.SetProperty(PENDING_REWARD_ORDER_PROPERTY_NAME, string.Empty);
            PlayerProfile.Instance.SetProperty(PENDING_CONFIGURATION_PROPERTY_NAME, string.Empty);
            PlayerProfile.Instance.UpdateProfile(onSaveSuccess, onSaveFailure);
        }

        public WoFConfiguration GetPendingConfiguration()
        {
            string propertyString = PlayerProfile.Instance.GetPropertyAsString(PENDING_CONFIGURATION_PROPERTY_NAME);
            return !string.IsNullOrEmpty(propertyString) ? GetWofConfigFromJson(propertyString) : null;
        }

        public WoFReward GetPendingReward()
        {
            string propertyString = PlayerProfile.Instance.GetPropertyAsString(PENDING_REWARD_ORDER_PROPERTY_NAME);
            return !string.IsNullOrEmpty(propertyString) ? GetWofRewardFromJson(propertyString) : null;
        }

        public void SavePendingReward(WoFReward reward, WoFConfiguration configuration, System.Action onSaveSuccess,
                                      System.Action onSaveFailure)
        {
            // A null reward or a configuration without rewards is stored as an empty string, which
            // reads back as nothing pending.
            PlayerProfile.Instance.SetProperty(PENDING_REWARD_ORDER_PROPERTY_NAME, GetJsonFromWoFReward(reward));
            PlayerProfile.Instance.SetProperty(PENDING_CONFIGURATION_PROPERTY_NAME, GetJsonFromWofConfiguration(configuration));
            PlayerProfile.Instance.UpdateProfile(onSaveSuccess, onSaveFailure);
        }

        #endregion

        private string GetJsonFromWoFReward(WoFReward reward)
        {
            if (reward != null)
            {
                var rewardProperties = new Dictionary<string, object>();

                rewardProperties.Add("order", reward.Order);
                rewardProperties.Add("name", reward.Name);
                rewardProperties.Add("quantity", reward.Quantity);
                rewardProperties.Add("probability", reward.Probability);

                return rewardProperties.SerializeSingle();
            }
            else
            {
                return string.Empty;
            }
        }

        private WoFReward GetWofRewardFromJson(string json)
        {
            IDictionary<string, object> rewardProperties = json.DeserializeSingle();

            // A missing key falls back to -1 or an empty name. Such a value fails the check below,
            // so an incomplete record decodes to null.
            int order = rewardProperties != null && rewardProperties.ContainsKey("order")
                ? int.Parse(rewardProperties["order"].ToString()) : -1;
            string name = rewardProperties != null && rewardProperties.ContainsKey("name")
                ? rewardProperties["name"].ToString() : string.Empty;
            int quantity = rewardProperties != null && rewardProperties.ContainsKey("quantity")
                ? int.Parse(rewardProperties["quantity"].ToString()) : -1;
            float probability = rewardProperties != null && rewardProperties.ContainsKey("probability")
                ? float.Parse(rewardProperties["probability"].ToString()) : -1;

            // The order must be above zero, so a reward stored with order 0 cannot be restored.
            if (order > 0 && quantity > 0 && probability > 0f && !string.IsNullOrEmpty(name))
            {
                return new WoFRewardTdF(order, name, quantity, probability);
            }
            else
            {
                return null;
            }
        }

        private string GetJsonFromWofConfiguration(WoFConfiguration config)
        {
            if (config != null && config.RewardsList != null && config.RewardsList.Count > 0)
            {
                var configProperties = new Dictionary<string, object>();

                // The "price" key cannot collide with reward keys, which are the numeric text of
                // each order.
                configProperties.Add("price", config.PriceInTokens);

                for (int i = 0; i < config.RewardsList.Count; i++)
                {
                    var rewardProperties = new Dictionary<string, object>();

                    rewardProperties.Add("name", config.RewardsList[i].Name);
                    rewardProperties.Add("quantity", config.RewardsList[i].Quantity);
                    rewardProperties.Add("probability", config.RewardsList[i].Probability);

                    // Two rewards with the same Order make Dictionary.Add throw ArgumentException.
                    // The value is a nested JSON string, so decoding must deserialize it a second
                    // time.
                    configProperties.Add(config.RewardsList[i].Order.ToString(), rewardProperties.SerializeSingle());
                }

                return configProperties.SerializeSingle();
            }

            return string.Empty;
        }

        private WoFConfiguration GetWofConfigFromJson(string json)
        {
            IDictionary<string, object> configProperties = json.DeserializeSingle();

            if (configProperties != null && configProperties.ContainsKey("price"))
            {
                int price = int.Parse(configProperties["price"].ToString());

                // Removing "price" leaves only reward entries for the loop below.
                configProperties.Remove("price");

                var enumerator = configProperties.GetEnumerator();
                var rewardProperties = new List<WoFReward>();

                while (enumerator.MoveNext())
                {
                    int order;
                    // A key that is not numeric gets order -1, and its entry is then dropped by
                    // the validity check.
                    order = int.TryParse(enumerator.Current.Key, out order) ? order : -1;

                    // The value was stored as a string, so it is converted back with ToString and
                    // parsed again.
                    IDictionary<string, object> rewardParams = enumerator.Current.Value.ToString().DeserializeSingle();

                    string name = rewardParams != null && rewardParams.ContainsKey("name")
                        ? rewardParams["name"].ToString() : string.Empty;
                    int quantity = rewardParams != null && rewardParams.ContainsKey("quantity")
                        ? int.Parse(rewardParams["quantity"].ToString()) : -1;
                    float probability = rewardParams != null && rewardParams.ContainsKey("probability")
                        ? float.Parse(rewardParams["probability"].ToString()) : -1;

                    if (order > 0 && quantity > 0 && probability > 0f && !string.IsNullOrEmpty(name))
                    {
                        rewardProperties.Add(new WoFRewardTdF(order, name, quantity, probability));
                    }
                }

                // For {"price":5,"1":"{name C_SOFT, quantity 100, probability 0.5}"}, the result
                // is one reward with order 1 and a price of 5. If no entry is valid, the result is
                // null.
                return rewardProperties.Count > 0 ? new WoFConfiguration(0, rewardProperties, price) : null;
            }

            return null;
        }
    }
}
