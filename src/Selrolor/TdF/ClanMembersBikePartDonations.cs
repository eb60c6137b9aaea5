/*
 * Holds the list of bike part donations made to clan members and converts it to and from JSON.
 * Saving removes duplicates, then writes one page of up to 40 donations as flat t, r and l keys
 * with a number suffix. Loading accepts either a "donations" array of objects or that flat key
 * format, can add to or replace the current list, and removes duplicates at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TdF.Localization;
using TdF.ResourcesManagement;

namespace Selrolor.TdF
{
    /// <summary>
    /// One donation: who received which part label, and when, in ticks. giverPlayerTeamName is not
    /// set by the constructor.
    /// </summary>
    public class BikePartDonation
    {
        public long timeDonated_ticks;
        public string receiverID;
        public string bikePart_playliveLabel;
        public string giverPlayerTeamName;

        public BikePartDonation(string _receiverID, string _bikePart_playliveLabel, long _timeDonated_ticks)
        {
            receiverID = _receiverID;
            bikePart_playliveLabel = _bikePart_playliveLabel;
            timeDonated_ticks = _timeDonated_ticks;
        }
    }

    public class ClanMembersBikePartDonations
    {
        public List<BikePartDonation> donations = null;

        public ClanMembersBikePartDonations()
        {
        }
        
        /// <summary>
        /// count is a 1-based page number of 40 records. For example, count 2 writes indices 40 to
        /// 79. Keys keep the absolute index, so page 2 writes t40 to t79. It returns null when the
        /// page holds no records.
        /// </summary>
        public string SaveToJSON(int count)
        {
            Hashtable b = new Hashtable();

            // Deduplicating replaces the stored list itself, so page indices count from the
            // deduplicated order.
            donations = RemoveDuplicates(donations);

            if (donations != null)
            {
                int recordPerPage = 40;
                int end = count * recordPerPage;
                int start = (count - 1) * recordPerPage;

                for (int i = start; i < donations.Count && i < end; i++)
                {
                    b["t" + i.ToString()] = (donations[i].timeDonated_ticks.ToString());
                    b["r" + i.ToString()] = (donations[i].receiverID.ToString());
                    b["l" + i.ToString()] = (donations[i].bikePart_playliveLabel.ToString());
                }
            }

            return b.Count > 0 ? MiniJSON.JsonEncode(b) : null;
        }

        /// <summary>
        /// When append is true, existing donations are kept and new ones are added; otherwise the
        /// list starts empty. A null or undecodable json leaves the list empty, or unchanged when
        /// appending.
        /// </summary>
        public void LoadFromJSON(string json, bool append = false)
        {
            if (append)
            {
                if(donations == null)
                {
                    donations = new List<BikePartDonation>();
                }
            }
            else
            {
                donations = new List<BikePartDonation>();
            }

            if (json != null)
            {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                {
                    if (data.ContainsKey("donations"))
                    {
                        if (data["donations"] != null)
                        {
                            System.Collections.ArrayList list = data["donations"] as System.Collections.ArrayList;
                            if (list != null)
                            {
                                foreach (var item in list)
                                {
                                    if (item != null)
                                    {
                                        if (item is Hashtable)
                                        {
                                            Hashtable ht = item as Hashtable;
                                            if (ht.ContainsKey("timeDonated_ticks") &&
                                        ht.ContainsKey("receiverID") &&
                                        ht.ContainsKey("bikePart_playliveLabel"))
                                            {
                                                // The timestamp is parsed as a double and then cast
                                                // to long. If parsing fails, d stays 0 and the
                                                // donation gets timestamp 0.
                                                double d = 0;
                                                double.TryParse(ht["timeDonated_ticks"].ToString(), out d);
                                                BikePartDonation don = new BikePartDonation(ht["receiverID"].ToString(),
                                                ht["bikePart_playliveLabel"].ToString(),
                                                (long)d);
                                                donations.Add(don);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else // for backward compatiblity
                    {
                        // Scans suffixes 0 to 349 and does not stop at gaps, so a saved page such
                        // as 40 to 79 still loads. A suffix loads only when all three keys exist,
                        // and a timestamp that is not an integer makes long.Parse throw.
                        int maxCount = 350;
                        for(int i = 0; i < maxCount; i++)
                        {
                            if (data.ContainsKey("t" + i.ToString()) &&
                                data.ContainsKey("r" + i.ToString()) &&
                                data.ContainsKey("l" + i.ToString()))
                            {
                                BikePartDonation donation = new BikePartDonation(data["r" + i.ToString()].ToString(), // receiver ID
                                                        data["l" + i.ToString()].ToString(), // bike part label
                                                        long.Parse(data["t" + i.ToString()].ToString())); // timestamp
                                donations.Add(donation);
                            }
                        }
                    }
                }                
            }

            // Also removes duplicates between appended and existing entries.
            donations = RemoveDuplicates(donations);
        }

        /// <summary>
        /// Keeps the first of any donations that match on label, receiver and timestamp, and keeps
        /// the original order. Each item is compared with all kept items, so the cost grows with
        /// the square of the count. A null list returns null.
        /// </summary>
        List<BikePartDonation> RemoveDuplicates(List<BikePartDonation> donationsList)
        {
            if (donationsList == null)
            {
                return null;
            }

            List<BikePartDonation> resultList = new List<BikePartDonation>();
            for(int i=0; i< donationsList.Count; i++)
            {
                bool hasItem = false;
                for (int j = 0; j < resultList.Count; j++)
                {
                    if (donationsList[i].bikePart_playliveLabel.Equals(resultList[j].bikePart_playliveLabel) &&
                            donationsList[i].receiverID.Equals(resultList[j].receiverID) &&
                            donationsList[i].timeDonated_ticks.Equals(resultList[j].timeDonated_ticks))
                    {
                        hasItem = true;
                        break;
                    }
                }

                if (!hasItem)
                {
                    resultList.Add(donationsList[i]);
                }
            }

            return resultList;
        }
    }
}
