/*
 * Keeps the player's career progress (LVL1) and per-competition progress (LVL3), reconciling each
 * between a local save and a server copy; the newer timestamp wins. Career data lives in a profile
 * property: RefreshProfile loads it and SaveLVL1Progress writes it. Competition data is cached in
 * a dictionary, and GetLVL3ProgressData fills a missing entry through FetchLVL3ProgressData, which
 * reads Playlive relation elements and merges them in OnGetProgressData. SaveLVL3ProgressData
 * writes locally first, then creates or updates the competition's relation element in two
 * requests, and finally saves the career data, which holds the relation id.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using TdF;
using TdF.ResourcesManagement;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive;
using Selrolor.TdF;
using Selrolor.FenvaLin;

namespace TdF.Player
{
	/// <summary>
	/// Tracks levels and competitions progress for player.
	/// Deals with level 1 and level 3 progress.
	/// </summary>
	public class PlayerProgress
	{
		private const string CAREER_PROGRESS_FIELD_NAME = "career_progress";
		private const string COMPETITION_PROGRESS_RELATION_TYPE = "CompetitionProgress";
		/// <summary>
		/// Static hooks raised around the upload made when OnGetProgressData finds local LVL3 data
		/// newer than the server's. SynchronizationCompleteCallback fires whether or not the
		/// requests succeed.
		/// </summary>
		public static Action OnSynchronizingCallback;
		public static Action SynchronizationCompleteCallback;

		private LVL1ProgressData LVL1ProgressData 	{ get; set; }
		/// <summary>
		/// Cache keyed by competition id. Fetch and save add entries, and only RefreshProfile
		/// removes them.
		/// </summary>
		private Dictionary<int, LVL3ProgressData> LVL3ProgressData 	{ get; set; }

		public PlayerProgress ()
		{
			LVL1ProgressData = new LVL1ProgressData ();
			LVL3ProgressData = new Dictionary<int, LVL3ProgressData> ();
		}

		public void RefreshProfile ()
		{
			// Clearing the cache makes the next GetLVL3ProgressData for each competition fetch
			// from the server again.
			LVL1ProgressData.Reset ();
			LVL3ProgressData.Clear ();

			string jsonLVL1ProfileData = Singleton<PlayerProfile>.Instance.GetPropertyAsString (CAREER_PROGRESS_FIELD_NAME);

			if (jsonLVL1ProfileData != null) {
				LVL1ProgressData.LoadFromJSON (jsonLVL1ProfileData);
			}

			string localLVL1Timestamp = SaveHelper.LoadTimestamp (LVL1ProgressData.Tag);
			// With no local timestamp, the profile copy is stamped with the current server time
			// and written locally as the baseline that the next refresh compares against.
			if (localLVL1Timestamp == null) {
				LVL1ProgressData.Timestamp = Helpers.DateTimeToString (ServerTime.Now);
				SaveHelper.SaveData (LVL1ProgressData.Tag, LVL1ProgressData.SaveToJSON ());
				SaveHelper.SaveTimestamp (LVL1ProgressData.Tag, LVL1ProgressData.Timestamp);
			} else {
                // The local copy wins when the profile has no timestamp or the local one is
                // strictly newer. It is then loaded, keeps its local timestamp and is written back
                // to the profile property. When the profile copy is as new or newer, it is kept
                // and the local save is left untouched.
                if (LVL1ProgressData.Timestamp == null || Helpers.StringToDateTime(localLVL1Timestamp) > Helpers.StringToDateTime(LVL1ProgressData.Timestamp))
                {
                    LVL1ProgressData.LoadFromJSON(SaveHelper.LoadData(LVL1ProgressData.Tag));
                    LVL1ProgressData.Timestamp = localLVL1Timestamp;
                    Singleton<PlayerProfile>.Instance.SetProperty(CAREER_PROGRESS_FIELD_NAME, LVL1ProgressData.SaveToJSON());
                    // The server update is skipped when HaveOnlyTimestampToSave reports true.
                    if (!LVL1ProgressData.HaveOnlyTimestampToSave())
                        Singleton<PlayerProfile>.Instance.UpdateProfile(delegate () {}, null);
                }
			}
		}

		public void SaveLVL1Progress (Action callback = null, bool save = true)
		{
			// Every call stamps the data with the current server time and updates the profile
			// property in memory, even when nothing is sent.
			LVL1ProgressData.Timestamp = Helpers.DateTimeToString(ServerTime.Now);
			Singleton<PlayerProfile>.Instance.SetProperty (CAREER_PROGRESS_FIELD_NAME, LVL1ProgressData.SaveToJSON());
			
			// The profile is sent only if there is more than a timestamp to save, no mandatory
			// tutorial is running and save is true. Otherwise the callback, which may be null,
			// runs at once.
			if (!LVL1ProgressData.HaveOnlyTimestampToSave() && !TutorialController.IsMandatoryTutorialInProgress() && save)
				Singleton<PlayerProfile>.Instance.UpdateProfile (callback, null);
			else
			{
				if (callback != null)
					callback();
			}
		}

		public LVL1ProgressData GetLVL1ProgressData ()
		{
			return LVL1ProgressData;
		}

		public void GetLVL3ProgressData(int competitionId, Action<LVL3ProgressData> callback)
		{
			// On a hit the callback runs synchronously. On a miss the fetch always ends by adding
			// an entry for the id, even on errors, so the recursive call is served from the cache.
			if (LVL3ProgressData.ContainsKey (competitionId)) 
			{
				callback (LVL3ProgressData[competitionId]);
			} 
			else 
			{
				FetchLVL3ProgressData (competitionId, delegate() 
				                       {
					GetLVL3ProgressData (competitionId, callback);
				});
			}
		}

		public void SaveLVL3ProgressData(int competitionId, Action callback)
		{
			if (!LVL3ProgressData.ContainsKey (competitionId)) 
			{
				// A blank entry is created for a new competition so the save below has an object
				// to stamp.
				LVL3ProgressData [competitionId] = new LVL3ProgressData (competitionId);
			}

			LVL3ProgressData progressData = LVL3ProgressData [competitionId];
			SaveLVL3ProgressData (progressData, competitionId, callback);

		}

		public void SaveLVL3ProgressData(LVL3ProgressData progressData, int competitionId, Action callback, bool saveOnlyLvl3 = false)
		{
			// The same timestamp goes on the LVL3 data and the career data, and the career data is
			// updated from the LVL3 data before either is written.
			progressData.Timestamp = Helpers.DateTimeToString(ServerTime.Now);
			LVL3ProgressData [competitionId] = progressData;
			LVL1ProgressData.Timestamp = progressData.Timestamp;
			LVL1ProgressData.Update(progressData);

			// Local writes happen before any network request. The local timestamp is therefore
			// never older than what the server receives, and it wins on the next load if the
			// upload fails.
			SaveHelper.SaveData(progressData.Tag, progressData.SaveToJSON());
			// Additional data is stored under the tag plus the suffix AD, the same key
			// OnGetProgressData reads.
			SaveHelper.SaveData(progressData.Tag + "AD", progressData.SaveToJSONAdditionalData());
			SaveHelper.SaveTimestamp(progressData.Tag, progressData.Timestamp);

			LVL1ProgressData.Timestamp = progressData.Timestamp;
			SaveHelper.SaveData(LVL1ProgressData.Tag, LVL1ProgressData.SaveToJSON());
			SaveHelper.SaveTimestamp(LVL1ProgressData.Tag, LVL1ProgressData.Timestamp);



			// Save flags are cleared once local data is written, before the server requests
			// complete.
			progressData.ShouldBeSaved = false;
			progressData.ObjectivesData.ShouldBeSaved = false;

			// Main fields and additional data go to the server in separate requests.
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("owner_profile_id", Singleton<PlayerProfile>.Instance.GetProfile().Id);
			properties.Add("tag", progressData.Tag);
			properties.Add("json", progressData.SaveToJSONObject());
			
			Dictionary<string, object> additionalProperties = new Dictionary<string, object>();
			additionalProperties.Add("jsonAD", progressData.SaveToJSONObjectAdditionalData());
			
			
			properties.Add("timestamp", progressData.Timestamp);

			if (saveOnlyLvl3)
			{
				//save just lvl1
				SaveLVL1Progress(null, false);
			}
			
			// With a known relation id, this competition's element is found or created; otherwise
			// a new relation is created first. The element id is a GUID built from the competition
			// id.
			if(this.LVL1ProgressData.CompetitionRelationId != null)
			{
				//update relation
				string elementId = Helpers.IntToGuid(competitionId).ToString();

				// Creates the element with the main properties and then adds the additional data.
				// The career save runs only after both succeed.
				Action createRelationElement = () => {
					PlayliveRelationRequests.AddRelationElement(this.LVL1ProgressData.CompetitionRelationId, Singleton<PlayerProfile>.Instance.GetProfile().Id, elementId, COMPETITION_PROGRESS_RELATION_TYPE, (Relation relation) => {
						PlayliveRelationRequests.UpdateRelationElement(relation.RelationId, relation.ElementId, additionalProperties, (bool success) =>
						                          {
							SaveLVL1Progress(callback, !saveOnlyLvl3);
						}, (System.Exception ex) =>
						                          {
							Debug.LogError("Additional properties update failed (1). Ex: "+ex);
							if (callback != null)
								callback();
						});
					}, (Exception ex) => {
						Debug.LogError("PlayerProgress::Relation element creation failed. Ex: "+ex);
						if (callback != null)
							callback();
					},properties);

				};
				// Filters elements to this player and the tag LVL3_ plus the competition id.
				Criteria post = GetProgressRelationCriteria(competitionId);
				PlayliveRelationRequests.GetRelationElements(this.LVL1ProgressData.CompetitionRelationId, (List<Relation> list) => {
					// The lookup compares against the GUID string with dashes removed, while the
					// update requests below pass it with dashes.
					string elementIdToCompare = elementId.Replace("-", String.Empty);
					if(list.Find( r => r.ElementId.Equals(elementIdToCompare)) == null)
					{
						createRelationElement();
					}
					else
					{
						// For an existing element, the main properties are updated first, then the
						// additional data, then the career save.
						PlayliveRelationRequests.UpdateRelationElement(this.LVL1ProgressData.CompetitionRelationId, elementId, properties, (bool success) => {
							PlayliveRelationRequests.UpdateRelationElement(this.LVL1ProgressData.CompetitionRelationId, elementId, additionalProperties, delegate(bool isOk)
							                                                                     {
								SaveLVL1Progress(callback, !saveOnlyLvl3);
							}, (System.Exception ex) =>
							                                                                     {
								Debug.LogError("Additional properties update failed (2). Ex: "+ex);
								if (callback != null)
									callback();
							});
						}, (Exception ex) => {
							//Shouldn't happened
							Debug.LogError("PlayerProgress::Relation was supposed to be already created but update was unsuccessfull. Ex: "+ex);
							if (callback != null)
								callback();
						});
					}
				}, (Exception ex) => {
                    // A failed lookup is treated as a missing element and leads to creation.
                    createRelationElement();
				}, post);			
			}
			else
			{
                // The relation is created with the main properties, and the additional data
                // follows in a second request.
                PlayliveRelationRequests.CreateRelation(Singleton<PlayerProfile>.Instance.GetProfile().Id, Helpers.IntToGuid(competitionId).ToString(), COMPETITION_PROGRESS_RELATION_TYPE, (Relation relation) => {

                    PlayliveRelationRequests.UpdateRelationElement(relation.RelationId, relation.ElementId, additionalProperties, delegate(bool isOk)
                                                                     {
                        // The new relation id is stored in the career data before SaveLVL1Progress
                        // writes it to the profile, so later saves reuse this relation.
                        this.LVL1ProgressData.CompetitionRelationId = relation.RelationId;

                        SaveLVL1Progress(callback, !saveOnlyLvl3);
                    }, (System.Exception ex) =>
                                                                     {
                        Debug.LogError("Additional properties update failed (3). Ex: "+ex);
                        if (callback != null)
                            callback();
                    });

                }, (Exception ex) => {
                    // On any failure in these chains the callback still runs, but SaveLVL1Progress
                    // is skipped.
                    Debug.LogError("PlayerProgress::Relation creation failed. Ex: "+ex);
                    if (callback != null)
                        callback();
                },properties);
			}


		}

		private Criteria GetProgressRelationCriteria(int competitionId) {

			Criteria post = new Criteria();
			post.SetPropertyFilter("owner_profile_id", Singleton<PlayerProfile>.Instance.GetProfile().Id);
			post.SetPropertyFilter("tag", "LVL3_" + competitionId.ToString());
			return post;
		}

		// Get improgress data and update the one in LVL3ProgressData;
		private void FetchLVL3ProgressData(int competitionId, Action callback)
		{
            // Without a relation id, or when the request fails, the entry is built with no server
            // data. The callback runs in every case.
            if(this.LVL1ProgressData.CompetitionRelationId != null)
			{
				Criteria post = GetProgressRelationCriteria(competitionId);
				PlayliveRelationRequests.GetRelationElements(this.LVL1ProgressData.CompetitionRelationId, (List<Relation> relationElements) => {
					this.OnGetLVL3ProgressData(relationElements, competitionId);
					if (callback != null)
						callback();
				},(Exception ex) => {
					this.OnGetLVL3ProgressData(null, competitionId);
					if (callback != null)
						callback();
				}, post);
			} 
			else 
            {
                OnGetLVL3ProgressData(null, competitionId);
                if (callback != null)
                    callback();
			}

		}

		// This method will load saved progress if it exists
		private void OnGetLVL3ProgressData(List<Relation> elements, int competitionId) 
		{
			// The cached object, if any, is filled in place and stored again. With null or empty
			// elements it is stored unchanged, so a new competition gets a blank entry.
			LVL3ProgressData targetProgressData = null;
			if (this.LVL3ProgressData.ContainsKey (competitionId)) 
			{
				targetProgressData = LVL3ProgressData [competitionId];
			} 
			else 
			{
				targetProgressData = new LVL3ProgressData(competitionId);
			}

			OnGetProgressData(targetProgressData, elements);

			if (this.LVL3ProgressData.ContainsKey (competitionId)) 
			{
				LVL3ProgressData [competitionId] = targetProgressData;
			} 
			else 
			{
				LVL3ProgressData.Add (competitionId, targetProgressData);
			}
		}


		private void OnGetProgressData(ISavedData progressData, List<Relation> elements)
		{
			if (elements != null && elements.Count >= 1) 
			{
				if(elements.Count > 1)
				{
					// With several matches, the one with the newest server timestamp is used.
					elements = elements.OrderByDescending (item => Helpers.StringToDateTime (item.Properties ["timestamp"].ToString ())).ToList ();
				}
				
				Relation element = elements [0];
				
				string tag = element.Properties ["tag"] as string;
                // Cannot cast a dictionary to string. Dictionary got as is by playlive server
				object json = element.Properties ["json"];
				object jsonAdditionalData = element.Properties.ContainsKey("jsonAD") ? element.Properties ["jsonAD"] : null;
				string serverTimestamp = element.Properties ["timestamp"] as string;
				string localTimestamp = SaveHelper.LoadTimestamp (tag);
				
				bool needToCacheLocalyLoadedData = false;
				// First load on this device: the server copy is written locally below.
				if (localTimestamp == null && serverTimestamp != null) 
				{
					Debug.Log ("PlayerProgress::OnGetProgressData - no local save for this competition exists - will save it loaded from server");
					needToCacheLocalyLoadedData = true;
				}
				
				string localJson = null;
				string jsonAD = null;
				// Local data is read only when the server has no timestamp or the local timestamp
				// is strictly newer; equal timestamps keep the server copy.
				if (serverTimestamp == null || (localTimestamp != null && serverTimestamp != null && Helpers.StringToDateTime (localTimestamp) > Helpers.StringToDateTime (serverTimestamp))) 
				{
					Debug.Log ("PlayerProgress::OnGetProgressData - local save is newer than playlive save");
					localJson = SaveHelper.LoadData (tag);
					jsonAD = SaveHelper.LoadData (tag + "AD");
				}
				
				progressData.Tag = tag;
				// Server timestamp by default, replaced by the local one if local data was loaded.
				progressData.Timestamp = serverTimestamp;

				// localJson stays null when no local data exists, and the server branch is used
				// instead.
				if (localJson != null) 
				{
					progressData.Timestamp = localTimestamp;
					progressData.LoadFromJSON (localJson);
					progressData.LoadFromJSONAdditionalData(jsonAD);
					// The local data is pushed back to the server: tag, json and timestamp in one
					// update, then the additional data in a second.
					var dict = new Dictionary<string, object>();
					dict.Add("tag", tag);
					dict.Add("json", progressData.SaveToJSONObject());
					var dictAD = progressData.SaveToJSONObjectAdditionalData();
					dict.Add("timestamp", localTimestamp);

					//SYNCHRONIZATION
					if (OnSynchronizingCallback != null)
						OnSynchronizingCallback();

					PlayliveRelationRequests.UpdateRelationElement(element.RelationId, element.ElementId, dict, delegate(bool success) {
						var dict2 = new Dictionary<string, object>();
						dict2 ["jsonAD"] = dictAD;
						
						PlayliveRelationRequests.UpdateRelationElement(element.RelationId, element.ElementId, dict2, delegate(bool isOk) 
						                  {
							//SYNCHRONIZATION
							if (SynchronizationCompleteCallback != null)
								SynchronizationCompleteCallback();
						}, (Exception ex) => { 
							//SYNCHRONIZATION
							if (SynchronizationCompleteCallback != null)
								SynchronizationCompleteCallback();
						});
					}, (Exception ex) => { 
						//SYNCHRONIZATION
						if (SynchronizationCompleteCallback != null)
							SynchronizationCompleteCallback();
					});
				} 
				else 
				{
					// The server payload may be a JSON string or a parsed object, so both forms
					// are handled. Additional data is optional.
					if(json is string)
					{
						progressData.LoadFromJSON (json as string);
					} else {
						progressData.LoadFromJSONObject(json);
					}
					
					
					if(jsonAdditionalData != null)
					{
						if(jsonAdditionalData is string)
						{
							progressData.LoadFromJSONAdditionalData (jsonAdditionalData as string);
						} else {
							progressData.LoadFromJSONObjectAdditionalData(jsonAdditionalData);
						}
					}
					
					
					if (needToCacheLocalyLoadedData) 
					{
						// Cached with the server timestamp, so the next load finds equal
						// timestamps and keeps the server copy until local data is saved again.
						SaveHelper.SaveData (tag, progressData.SaveToJSON ());
						SaveHelper.SaveData (tag + "AD", progressData.SaveToJSONAdditionalData ());
						SaveHelper.SaveTimestamp (tag, serverTimestamp);
					}
				}
			}
		}
	}
}
