/*
 * Holds one clan in-app purchase event: promotion id, purchase time, sender id and clan id. It is
 * built either from explicit values or from a message whose Body is JSON, and in the second case
 * it keeps the message id. GetJson and LoadFromJson share the short keys Id, Date, S and C. The id
 * is written as a string and parsed back with int.Parse.
 */
using System;
using System.Collections;
using Selrolor.Playlive.Entities;
using UnityEngine;

namespace Selrolor.TdF {
    public class ClanIAPData {
        public int ClanIAPPromotionId;
        public DateTime PurchaseData;
        public string SenderPlayerId;
        public string ClanId;
        
        private string messageId;

        public ClanIAPData( Message message ) {
            // With a null message or body, an error is logged and every field, messageId included,
            // keeps its default.
            if( message != null && message.Body != null ) {
                this.messageId = message.Id;

                this.LoadFromJson( message.Body );
            }
            else {
                Debug.LogError( "ClanIAPData::ClanIAPData - message or its properties are null or don't contain data json!" );
            }
        }

        /// <summary>
        /// messageId stays null for purchases built this way.
        /// </summary>
        public ClanIAPData(int _clanIAPPromotionId, DateTime _purchaseData, string _senderPlayerId, string _clanId) {
            this.ClanIAPPromotionId = _clanIAPPromotionId;
            this.PurchaseData = _purchaseData;
            this.SenderPlayerId = _senderPlayerId;
            this.ClanId = _clanId;
        }

        public string MessageId { get { return messageId; } }

        // Serialize to properties
        public string GetJson() {
            return MiniJSON.JsonEncode( new Hashtable { { "Id", ClanIAPPromotionId.ToString() }, { "Date", Helpers.DateTimeToString( PurchaseData ) }, { "S", SenderPlayerId }, { "C", ClanId } } );
        }

        // Deserialize from properties
        private void LoadFromJson( string json ) {
            if (json != null) {
                Hashtable dataJson = (Hashtable)MiniJSON.JsonDecode( json );

                if( dataJson != null ) {
                    // Missing keys load as defaults: -1 for the promotion id, a fixed early date
                    // for the purchase time, and null for both ids.
                    this.ClanIAPPromotionId = dataJson.ContainsKey( "Id" ) ? int.Parse( (string)dataJson[ "Id" ] ) : -1;
                    this.PurchaseData = dataJson.ContainsKey( "Date" ) ? Helpers.StringToDateTime( (string)dataJson[ "Date" ] ) : new DateTime( 2000, 1, 1 );

                    this.SenderPlayerId = dataJson.ContainsKey( "S" ) ? (string)dataJson[ "S" ] : null;
                    this.ClanId = dataJson.ContainsKey( "C" ) ? (string)dataJson[ "C" ] : null;
                }
                else {
                    Debug.LogError( "ClanIAPData::LoadFromJson - hash is NULL - something went wrong" );
                }
            }
            else {
                Debug.LogError( "ClanIAPData::LoadFromJson - json is NULL!" );
            }
        }
    }
}
