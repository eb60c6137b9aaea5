/*
 * Holds a booster reward as a type and a quantity and converts it to and from JSON with the keys T
 * (the type's integer value) and Q (the quantity). Loading starts from a JSON string or an already
 * decoded dictionary, and both paths end in LoadFromJsonInternal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Selrolor.TdF {
    public class BoosterRewardData {

		public int Quantity;
		public BoosterType BoosterType = BoosterType.BOOSTER_TYPE_1_CANNONBALL;

		public BoosterRewardData( BoosterType _type, int _quantity ) {
            BoosterType = _type;
            Quantity = _quantity;
        }

        public BoosterRewardData( string _json ) {
            LoadFromJson( _json );
        }

        /// <summary>
        /// asObject selects the decoded-dictionary path; otherwise the object's ToString text is
        /// parsed as JSON.
        /// </summary>
        public BoosterRewardData(object _json, bool asObject) {
            if (asObject) {
                LoadFromJsonObject(_json);
            } else {
                LoadFromJson(_json.ToString());
            }
        }

        #region json
        public Dictionary<string, object> SaveToJsonObject() {
            return SaveToJsonInternal( true );
        }
        public string SaveToJson() {
            return MiniJSON.JsonEncode( new Hashtable( SaveToJsonInternal( false ) ) );
        }
        private Dictionary<string, object> SaveToJsonInternal( bool asObject ) {

			Dictionary<string, object> res = new Dictionary<string, object>();
			res.Add( "T",			(int)BoosterType  );
			res.Add( "Q",		 Quantity         );
             
			return res;
        }

		public void LoadFromJson( string json ) {
			if( json != null ) {
                Hashtable ht = (Hashtable)MiniJSON.JsonDecode( json );
				if( ht != null ) {
					LoadFromJsonInternal( ht );
				}
			}
		}
        public void LoadFromJsonObject( object json ) {
            // Anything other than a string-keyed dictionary is ignored and leaves current values.
            if( json != null && json is Dictionary<string, object> ) {
                Dictionary<string, object> data = json as Dictionary<string, object>;
                LoadFromJsonInternal( new Hashtable( data ) );
            }
        }
        private void LoadFromJsonInternal( Hashtable data ) {

			// An absent key keeps that field's value, so a string-built reward loaded from {}
			// stays a BOOSTER_TYPE_1_CANNONBALL with quantity 0.
			if( data != null ) {
				if( data.ContainsKey( "T" ) ) {
					BoosterType = (BoosterType)int.Parse( data["T"].ToString() );
				}

				if( data.ContainsKey( "Q" ) ) {
					Quantity = int.Parse( data["Q"].ToString() );
				}
			}
		}
		#endregion json
	}
}
