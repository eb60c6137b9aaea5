/*
 * Builds a ranked list of contributors for one clan event. Setup first destroys the rows from any
 * earlier call, then gives each member a points value. The local player takes
 * PointsAcquiredThisEvent from the passed event data. Other members are looked up by event ID in
 * the "ClanEventData" entry of their Properties, and anyone not found scores 0. Members are then
 * sorted by points, descending, and one prefab row is created for each, numbered from 1.
 */
namespace Selrolor.TdF{

using Selrolor.Playlive.Entities;
using System.Collections.Generic;
using System.Linq;
using global::TdF.ResourcesManagement.Loading;
using UnityEngine;

public class ClanEventContributorsList : MonoBehaviour{
    [SerializeField] private GameObject contributorRowPrefab;
    [SerializeField] private Transform contributorsParent;

    /// <summary>
    /// Holds the rows made by the last Setup so the next call can destroy them.
    /// </summary>
    private List<ClanEventContributorsListRow> rows = new List<ClanEventContributorsListRow>();


    public void Setup(ClanEventData currentEventData, List<Profile> members){
        // DestroyImmediate removes the old rows right away rather than at the end of the frame, so
        // they are gone before the new rows are added under the same parent.
        if(rows != null){
            for(int i = 0; i < rows.Count; i++){
                DestroyImmediate(rows[i].gameObject);
            }
            rows.Clear();
        }else{
            rows = new List<ClanEventContributorsListRow>();
        }

        if(members != null){

            List<ClanEventPointsProfile> listToSort = new List<ClanEventPointsProfile>();
            for(int i = 0; i < members.Count; i++){
                bool foundMemberInEvent = false;
                Profile member = members[i];
                // The local player is matched by Id and always uses the live event data, never
                // history stored in Properties.
                if(member.Id.Equals(Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile().Id)){
                    foundMemberInEvent = true;
                    listToSort.Add(new ClanEventPointsProfile(currentEventData.PointsAcquiredThisEvent, Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile()));
                }else if(member.Properties != null && member.Properties.ContainsKey("ClanEventData")){
                    object memberEvents = member.Properties["ClanEventData"];
                    if(memberEvents != null){
                        ClanEventHistoryData data = new ClanEventHistoryData();
                        // Stored event data may be a JSON string or an already parsed object, so
                        // the matching loader is used.
                        if(memberEvents is string){
                            data.LoadFromJSON((string)memberEvents, null, true, true);
                        }else{
                            data.LoadFromJSONObject(memberEvents, null, true, true);    
                        }
                        if(data.History != null && data.History.Count > 0){
                            // A member counts for this event only when a history entry has the
                            // same EventID. Otherwise they fall through to the zero-points entry
                            // below.
                            ClanEventData foundEvent = data.History.Find(e => e.StaticDataReference.EventID.Equals(currentEventData.StaticDataReference.EventID));
                            if(foundEvent != null){
                                foundMemberInEvent = true;
                                listToSort.Add(new ClanEventPointsProfile(foundEvent.PointsAcquiredThisEvent, member));
                            }
                        }
                    }
                    
                }

                // Each member is added exactly once, so there is one row per entry in members.
                if(!foundMemberInEvent){
                    listToSort.Add(new ClanEventPointsProfile(0, member));
                }
                
            }

            // OrderByDescending keeps equal scores in input order. For example, A=0, B=50 and C=50
            // give B rank 1, C rank 2 and A rank 3.
            listToSort = listToSort.OrderByDescending(m => m.Points).ToList();

            for(int i = 0; i < listToSort.Count; i++){
                    ClanEventContributorsListRow newRow = Instantiate(contributorRowPrefab, contributorsParent).GetComponent<ClanEventContributorsListRow>();
                    ClanEventPointsProfile cepp = listToSort[i];

                    Profile member = cepp.Profile;
                    // The local player's row takes its name, flag and Facebook id from the current
                    // PlayerProfile.
                    if(member.Id.Equals(Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile().Id)){
                        member = Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile();
                    }

                    // Properties may be null here, as in the FacebookId lookup below.
                    string name = member.Properties != null && member.Properties.ContainsKey("UniqueTeamName") ? member.Properties["UniqueTeamName"].ToString() : "ERROR";
                    // Rank is the position after sorting plus one, so tied points still get
                    // different ranks.
                    int rank = i+1;
                    int points = cepp.Points;
                    // Missing keys fall back to "ERROR" for the name, "FRANCE" for the nationality
                    // and null for the Facebook id, which the row treats as having no picture.
                    string nationality = member.Properties != null && member.Properties.ContainsKey("Nationality") ? member.Properties["Nationality"].ToString() : "FRANCE";
                    string facebookID = member.Properties != null && member.Properties.ContainsKey("FacebookId") ? member.Properties["FacebookId"].ToString() : null;
                
                    newRow.Setup(name, rank, points, nationality, facebookID);

                    rows.Add(newRow);
            }
        }
        // The parent's y is set to -2000 on every call, even when members is null, and x and z are
        // kept.
        contributorsParent.localPosition = new Vector3(contributorsParent.localPosition.x, -2000, contributorsParent.localPosition.z);
    }

    //dumb down class for sorting
    private class ClanEventPointsProfile{
        public int Points;
        public Profile Profile;

        public ClanEventPointsProfile(int _points, Profile _profile){
            Points = _points;
            Profile = _profile;
        }
    }
}
}
