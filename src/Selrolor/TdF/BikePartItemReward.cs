using System.Collections;
using System.Collections.Generic;
using TdF.ResourcesManagement;

namespace Selrolor.TdF {
    /// <summary>
    /// A number of bike parts of one kind given as a reward, stored as JSON under the short keys
    /// "L" (the part's item label) and "Q".
    /// </summary>
    public class BikePartItemReward {

        public BikePartItem Item;
        public int Quantity;
        // Set where the reward only shows which kind of part may come, not a drawn one.
        private bool isGeneric;

        public BikePartItemReward(BikePartItem _item, int _quantity) {
            Item = _item;
            Quantity = _quantity;
        }

        public BikePartItemReward(BikePartItem _item, int _quantity, bool _isGeneric) : this(_item, _quantity) {
            isGeneric = _isGeneric;
        }

        public BikePartItemReward(string _json) {
            LoadFromJson(_json);
        }

        public BikePartItemReward(object _json, bool asObject) {
            if (asObject) {
                LoadFromJsonObject(_json);
            } else {
                LoadFromJson(_json.ToString());
            }
        }

        #region json
        public Dictionary<string, object> SaveToJsonObject() {
            return SaveToJsonInternal();
        }

        public string SaveToJson() {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal()));
        }

        private Dictionary<string, object> SaveToJsonInternal() {
            Dictionary<string, object> res = new Dictionary<string, object>();
            res.Add("L", Item != null ? Item.label : null);
            res.Add("Q", Quantity);
            return res;
        }

        public void LoadFromJson(string json) {
            if (json != null) {
                Hashtable ht = (Hashtable)MiniJSON.JsonDecode(json);
                if (ht != null) {
                    LoadFromJsonInternal(ht);
                }
            }
        }

        public void LoadFromJsonObject(object json) {
            if (json is Dictionary<string, object>) {
                LoadFromJsonInternal(new Hashtable(json as Dictionary<string, object>));
            }
        }

        /// <summary>
        /// A label the item database doesn't know leaves Item null.
        /// </summary>
        private void LoadFromJsonInternal(Hashtable data) {
            if (data.ContainsKey("L") && data["L"] != null) {
                Item = ItemDatabase.Instance.GetItem(data["L"].ToString()) as BikePartItem;
            }
            if (data.ContainsKey("Q")) {
                Quantity = int.Parse(data["Q"].ToString());
            }
        }
        #endregion json
    }
}
