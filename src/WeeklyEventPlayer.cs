/*
 * Holds one weekly event opponent's rating, bike level, name and team, and saves or loads them as
 * JSON.
 */
using System.Collections;

public class WeeklyEventPlayer
{
    public int TeamRating;
    public int BikeLevel;
    public string Name;
    public TeamData Team;
    public bool HeadToHeadRival;

    public WeeklyEventPlayer()
    {
        // A default opponent is a multiplayer team of five cyclists, each with id 1.
        this.Team = new TeamData(null, false, true, new int[] { 1, 1, 1, 1, 1 });
    }
    
    public WeeklyEventPlayer(HeadToHeadRivalData data)
    {
        this.TeamRating = data.TeamRating;
        this.BikeLevel = data.BikeLevel;
        this.Name = data.Name;
        this.Team = data.Team;
        this.HeadToHeadRival = true;
    }

    public string SaveToJSON()
    {
        Hashtable data = new Hashtable();

        data["TR"] = this.TeamRating;
        data["BL"] = this.BikeLevel;
        data["N"] = this.Name;
        // The team is stored as its own JSON string inside this object, and LoadFromJSON decodes
        // it again through Team.LoadFromJson.
        data["T"] = this.Team.SaveToJson();

        return MiniJSON.JsonEncode(data);
    }

    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);

            if (data == null)
            {
                return;
            }

            // Missing keys default to rating 5, bike level 5 and the name Guest.
            this.TeamRating = data.ContainsKey("TR") ? int.Parse(data["TR"].ToString()) : 5;
            this.BikeLevel = data.ContainsKey("BL") ? int.Parse(data["BL"].ToString()) : 5;
            this.Name = data.ContainsKey("N") ? data["N"].ToString() : "Guest";

            if (data.ContainsKey("T"))
            {
                this.Team.LoadFromJson(data["T"].ToString(), -1);
            }
        }
    }
}
