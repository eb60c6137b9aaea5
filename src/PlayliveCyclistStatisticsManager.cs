/*
 * Keeps per-cyclist race statistics in memory, keyed by cyclist id, and persists them through
 * SaveHelper. LoadData clears the cache, then fills it from the local save if the saved-locally
 * flag exists. Otherwise it requests the CyclistsStatistics relation from PlayliveManager and
 * parses it in RelationFound. Reads create zeroed entries on demand, and the clear, update and
 * send calls end by writing the whole cache locally with SaveAllDataLocally. Participation and
 * best-rank maps are stored as "key:value," strings, converted by ConvertDictionaryToString and
 * ConvertStringToDictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using System;
using Selrolor.TdF;
using TdF.Player;
using Selrolor.FenvaLin;

public class PlayliveCyclistStatisticsManager
{
    private const string STATISTICS_SAVED_LOCALLY_KEY = "STATISTICS_SAVED_LOCALLY";

    /// <summary>
    /// Server relation element the cache was loaded from. LoadData resets it to null, and it stays
    /// null when data comes from the local save, in which case SendRelationUpdate does nothing.
    /// </summary>
    private Relation relationElementReference = null;

    /// <summary>
    /// One entry per cyclist id. Entries are reference objects, so changes callers make to values
    /// returned by GetCyclistStatisticsData change the cache directly.
    /// </summary>
    private Dictionary<int, CyclistStatisticData> statisticData = new Dictionary<int, CyclistStatisticData>();

    public void LoadData()
    {
        statisticData = new Dictionary<int, CyclistStatisticData>();
        relationElementReference = null;

        // Only SaveAllDataLocally writes the flag, and only when at least one entry was saved.
        // After the first local save, LoadData no longer reads the server relation.
        if (SaveHelper.HasSavedData(STATISTICS_SAVED_LOCALLY_KEY))
        {
            LoadAllDataFromLocalSave();
        }
        else
        {
            Singleton<PlayliveManager>.Instance.GetSingleElementRelation("CyclistsStatistics", RelationFound, null, true);
        }
    }

    /// <summary>
    /// Receives the found element or null; on null the cache stays empty. Each property value must
    /// be a string-keyed dictionary, and other values, or ones lacking cyclistId, become null and
    /// are skipped. A repeated cyclist id keeps the later entry.
    /// </summary>
    private void RelationFound(Relation element)
    {
        if (element != null)
        {
            relationElementReference = element;
            foreach (var oneProperty in relationElementReference.Properties)
            {
                Dictionary<string, object> cyclistStatisticData = oneProperty.Value as Dictionary<string, object>;
                var newStatisticData = CreateCyclistStatisticsObject(cyclistStatisticData);

                if (newStatisticData != null)
                {
                    if (statisticData.ContainsKey(newStatisticData.CyclistId))
                    {
                        statisticData[newStatisticData.CyclistId] = newStatisticData;
                    }
                    else
                    {
                        statisticData.Add(newStatisticData.CyclistId, newStatisticData);
                    }
                }
            }
        }
    }

    public void SendAllToServer()
    {
        // Builds one property per cached cyclist under "CyclistStats_<id>", in the layout of
        // CreateInsideProperties, then writes the cache locally. An empty cache only logs an
        // error.
        if (statisticData != null && statisticData.Count > 0)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            foreach (var oneCyclistStatisticData in statisticData)
            {
                var statisticDataToSend = oneCyclistStatisticData.Value;
                Dictionary<string, object> insideProperties = CreateInsideProperties(statisticDataToSend);

                properties.Add("CyclistStats_" + statisticDataToSend.CyclistId.ToString(), insideProperties);
            }

            SaveAllDataLocally();
        }
        else
        {
            Debug.LogError("PlayliveCyclistStatisticsManager::UpdateDataOnServer - nothing to send");
        }
    }

    /// <summary>
    /// Uses the relation and element ids captured in RelationFound; with no relation loaded, the
    /// update is dropped.
    /// </summary>
    private void SendRelationUpdate(Dictionary<string, object> properties)
    {
        if (relationElementReference != null)
        {
            PlayliveRelationRequests.UpdateRelationElement(relationElementReference.RelationId, relationElementReference.ElementId, properties, null, null);
        }
    }

    /// <summary>
    /// Each cyclist gets five keys prefixed "CyclistStats_&lt;id&gt;"; for example, id 12 writes
    /// CyclistStats_12-victories and four others. With an empty cache nothing is written, not even
    /// the flag.
    /// </summary>
    private void SaveAllDataLocally()
    {
        if (statisticData != null && statisticData.Count > 0)
        {
            foreach (var oneData in statisticData)
            {
                CyclistStatisticData data = oneData.Value;

                var prefix = "CyclistStats_" + data.CyclistId.ToString();
                SaveHelper.SaveData(prefix + "-cyclistId", data.CyclistId.ToString());
                SaveHelper.SaveData(prefix + "-victories", data.VictoriesCount.ToString());
                SaveHelper.SaveData(prefix + "-podiums", data.PodiumsCount.ToString());
                SaveHelper.SaveData(prefix + "-participations", ConvertDictionaryToString(data.CompetitionsParticipationCounts));
                SaveHelper.SaveData(prefix + "-bestRanks", ConvertDictionaryToString(data.BestCompetitionsRanks));
            }

            SaveHelper.SaveData(STATISTICS_SAVED_LOCALLY_KEY, "1");
        }
    }

    private void LoadAllDataFromLocalSave()
    {
        // Only owned cyclists are looked up, so saved statistics for cyclists not in the inventory
        // are not loaded.
        var ownedCyclists = Singleton<PlayerInventory>.Instance.GetOwnedCyclists();
        if (ownedCyclists != null)
        {
            for (int i = 0; i < ownedCyclists.Count; i++)
            {
                var cyclistId = ownedCyclists[i].CyclistId;

                try
                {
                    var prefix = "CyclistStats_" + cyclistId.ToString();

                    var cyclistIdString = SaveHelper.LoadData(prefix + "-cyclistId");
                    var victoriesString = SaveHelper.LoadData(prefix + "-victories");
                    var podiumsString   =  SaveHelper.LoadData(prefix + "-podiums");
                    var participationsString = SaveHelper.LoadData(prefix + "-participations");
                    var bestRanksString = SaveHelper.LoadData(prefix + "-bestRanks");

                    // All five keys must exist, or the cyclist is skipped without a log. The
                    // stored id string is only checked for presence; the owned cyclist's id is
                    // used instead.
                    if (cyclistIdString != null && victoriesString != null && podiumsString != null && participationsString != null && bestRanksString != null)
                    {
                        var victories = int.Parse(victoriesString);
                        var podiums = int.Parse(podiumsString);

                        var participationsDictionary = ConvertStringToDictionary(participationsString);
                        var bestRanksDictionary = ConvertStringToDictionary(bestRanksString);
                         
                        CyclistStatisticData data = new CyclistStatisticData(cyclistId, victories, podiums, participationsDictionary, bestRanksDictionary);
                        if (statisticData.ContainsKey(data.CyclistId))
                        {
                            statisticData[data.CyclistId] = data;
                        }
                        else
                        {
                            statisticData.Add(data.CyclistId, data);
                        }
                    }
                }
                catch (Exception)
                {
                    Debug.LogError("Error loading cyclist statistics data for cyclist with Id: " + cyclistId.ToString());
                }
            }
        }
    }

    public void ClearCyclistStatistics(int cyclistId)
    {
        // Resets the stored object in place, so references held by callers see the zeros too.
        // Unknown ids are ignored and nothing is saved.
        if (statisticData.ContainsKey(cyclistId))
        {
            var data = statisticData[cyclistId];
            data.VictoriesCount = 0;
            data.PodiumsCount = 0;
            data.CompetitionsParticipationCounts = new Dictionary<int, int>();
            data.BestCompetitionsRanks = new Dictionary<int, int>();

            SaveAllDataLocally();
        }
    }

    public CyclistStatisticData GetCyclistStatisticsData(int cyclistId)
    {
        // A missing cyclist gets a zeroed entry with null maps, added to the cache so later calls
        // return the same object. It reaches the local save with the next SaveAllDataLocally,
        // where the null maps are written as empty strings.
        if (!statisticData.ContainsKey(cyclistId))
        {
            statisticData.Add(cyclistId, new CyclistStatisticData(cyclistId, 0, 0, null, null));
        }

        return statisticData[cyclistId];
    }

    public void UpdateCyclistStatisticsData(CyclistStatisticData data, bool save = true)
    {

        // Replaces any entry with the same id by the passed object.
        if (statisticData.ContainsKey(data.CyclistId))
        {
            statisticData[data.CyclistId] = data;
        }
        else
        {
            statisticData.Add(data.CyclistId, data);
        }

        if (save)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            Dictionary<string, object> insideProperties = CreateInsideProperties(data);
            properties.Add("CyclistStats_" + data.CyclistId.ToString(), insideProperties);
        }

        // The whole cache is written locally after every update.
        SaveAllDataLocally();
    }

    public void SendToServerDataAboutCyclistsStatistics(List<CyclistData> list)
    {
        // Skipped entirely when the cache is empty, even if the list is not.
        // GetCyclistStatisticsData adds zeroed entries for listed cyclists without statistics, so
        // those are saved locally too. A cyclist id listed twice makes properties.Add throw.
        if (statisticData != null && statisticData.Count > 0)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            for (int i = 0; i < list.Count; i++)
            {
                CyclistStatisticData dataToSend = GetCyclistStatisticsData(list[i].StaticData.CyclistId);
                Dictionary<string, object> insideProperties = CreateInsideProperties(dataToSend);
                properties.Add("CyclistStats_" + dataToSend.CyclistId.ToString(), insideProperties);
            }

            SaveAllDataLocally();
        }
    }

    /// <summary>
    /// All values are stored as strings, with maps in the "key:value," form.
    /// CreateCyclistStatisticsObject reads the same five keys back.
    /// </summary>
    private Dictionary<string, object> CreateInsideProperties(CyclistStatisticData cyclistStatistics)
    {
        Dictionary<string, object> insideProperties = new Dictionary<string, object>();
        insideProperties.Add("cyclistId", cyclistStatistics.CyclistId.ToString());
        insideProperties.Add("victories", cyclistStatistics.VictoriesCount.ToString());
        insideProperties.Add("podiums", cyclistStatistics.PodiumsCount.ToString());
        insideProperties.Add("participations", ConvertDictionaryToString(cyclistStatistics.CompetitionsParticipationCounts));
        insideProperties.Add("bestRanks", ConvertDictionaryToString(cyclistStatistics.BestCompetitionsRanks));

        return insideProperties;
    }

    /// <summary>
    /// Returns null when the map is null or has no cyclistId. Values are turned into strings before
    /// conversion, so integers stored either as numbers or as strings are accepted.
    /// </summary>
    private CyclistStatisticData CreateCyclistStatisticsObject(Dictionary<string, object> insideProperties)
    {
        if (insideProperties != null && insideProperties.ContainsKey("cyclistId"))
        {
            int cyclistId = Convert.ToInt32(insideProperties["cyclistId"].ToString());
            int victories = Convert.ToInt32(insideProperties["victories"].ToString());
            int podiums = Convert.ToInt32(insideProperties["podiums"].ToString());
            Dictionary<int, int> participations = ConvertStringToDictionary(insideProperties["participations"].ToString());
            Dictionary<int, int> bestRanks = ConvertStringToDictionary(insideProperties["bestRanks"].ToString());

            return new CyclistStatisticData(cyclistId, victories, podiums, participations, bestRanks);
        }
        return null;
    }

    /// <summary>
    /// For example, {3:2, 7:1} gives "3:2,7:1," with a trailing comma; null or empty gives an empty
    /// string. Pair order follows the dictionary's enumeration.
    /// </summary>
    private string ConvertDictionaryToString(Dictionary<int, int> valueDictionary)
    {
        string retVal = string.Empty;
        if (valueDictionary != null)
        {
            foreach (var oneValue in valueDictionary)
            {
                retVal += oneValue.Key.ToString() + ":" + oneValue.Value.ToString() + ",";
            }
        }
        return retVal;
    }

    /// <summary>
    /// Inverse of ConvertDictionaryToString. "3:2,7:1," splits into "3:2", "7:1" and an empty
    /// piece, which the length check skips, giving {3:2, 7:1}. Null or empty input gives an empty
    /// dictionary, never null.
    /// </summary>
    private Dictionary<int, int> ConvertStringToDictionary(string valueString)
    {
        Dictionary<int, int> retVal = new Dictionary<int, int>();
        if (valueString != null && valueString.Length > 0)
        {
            var separatePairs = valueString.Split(',');
            foreach (var onePair in separatePairs)
            {
                // Pieces of length 0 or 1 are skipped. A longer piece without ':' makes
                // keyValuePair[1] throw IndexOutOfRangeException.
                if (onePair.Length > 1)
                {
                    var keyValuePair = onePair.Split(':');
                    int key = int.Parse(keyValuePair[0]);
                    int value = int.Parse(keyValuePair[1]);
                    // On a repeated key the first value is kept and the duplicate is only logged.
                    if (!retVal.ContainsKey(key))
                    {
                        retVal.Add(key, value);
                    }
                    else
                    {
                        Debug.Log("PlayliveCyclistStatisticsManager::ConvertStringToDictionary - key already in dictionary! key: " + key);
                    }
                }
            }
        }
        return retVal;
    }
}
