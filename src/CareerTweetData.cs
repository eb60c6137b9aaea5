/*
 * Holds one tweet template parsed from a row of string-keyed config data: a localized message id,
 * possible authors, and the condition and second-tweet settings. The constructor reads every field
 * from the row. The three Get methods turn the template into displayed rich text wrapped in color
 * tags. GetTweetAuthor resolves placeholder authors at call time, so two calls can return
 * different authors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Selrolor;
using Selrolor.TdF;
using TdF.Localization;


public class CareerTweetData {
    /// <summary>
    /// Values match the integers stored in the row; any other integer still casts without error.
    /// </summary>
    public enum CompetitionFinished {
        NO_MATTER = 0,
        YES = 1,
        NO = 2
    }

    public enum StageTypeFinished {
        NO_MATTER = 0,
        MOUNTAIN = 1,
        FLAT = 2
    }

    private const string CAREER_ID_FIELD_NAME = "id";
    private const string STAGE_WON_CONDITION_ID_FIELD_NAME = "rule_first_on_stage";
    private const string STAGE_OBJ_WON_CONDITION_ID_FIELD_NAME = "rule_stage_obj_met";
    private const string STAGE_ALMOST_LOST_CONDITION_ID_FIELD_NAME = "rule_almost_lost";
    private const string STAGE_ALMOST_WON_CONDITION_ID_FIELD_NAME = "rule_almost_won";
    private const string FIRST_COMPETITION_END_CONDITION_ID_FIELD_NAME = "first_cmpt";
    private const string TDF_COMPETITION_END_CONDITION_ID_FIELD_NAME = "cmpt_tdf";
    private const string VUELTA_COMPETITION_END_CONDITION_ID_FIELD_NAME = "cmpt_lf";
    private const string STAGE_TYPE_CONDITION_ID_FIELD_NAME = "stage_type";
    private const string DISPLAYED_AS_SECOND_TWEET_FIELD_NAME = "second_tweet";
    private const string PROBABILITY_OF_APPEARANCE_AS_SECOND_TWEET_FILED_NAME = "probability";
    private const string TEXT_LOC_ID_FIELD_NAME = "loc_text";
    private const string AUTHOR_LOC_ID_FIELD_NAME = "author";

    /// <summary>
    /// Every key must be present and parsable where int.Parse is used, or the indexer or parse
    /// throws; a null row leaves all properties at defaults and availableAuthors null.
    /// </summary>
    public CareerTweetData(Dictionary< string, object > entry) {
        if (entry != null) {
            tweetId = int.Parse(entry[CAREER_ID_FIELD_NAME].ToString());
            // Empty pieces, such as from a trailing comma, are dropped, so "a,,b," gives two
            // authors; spaces around names are kept.
            availableAuthors = new List<string>(entry[AUTHOR_LOC_ID_FIELD_NAME].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            messageLocId = entry[TEXT_LOC_ID_FIELD_NAME].ToString();
            // Each flag is true only for exactly 1; 0, 2 or any other integer reads as false.
            stageWonRequired = int.Parse(entry[STAGE_WON_CONDITION_ID_FIELD_NAME].ToString()) == 1;
            stageObjReachedRequired = int.Parse(entry[STAGE_OBJ_WON_CONDITION_ID_FIELD_NAME].ToString()) == 1 ;
            stageAlmostLost = int.Parse(entry[STAGE_ALMOST_LOST_CONDITION_ID_FIELD_NAME].ToString()) == 1;
            stageAlmostWon = int.Parse(entry[STAGE_ALMOST_WON_CONDITION_ID_FIELD_NAME].ToString()) == 1;
            firstCompetitionFinished = (CareerTweetData.CompetitionFinished)int.Parse(entry[FIRST_COMPETITION_END_CONDITION_ID_FIELD_NAME].ToString());
            tdfCompetitionFinished = (CareerTweetData.CompetitionFinished)int.Parse(entry[TDF_COMPETITION_END_CONDITION_ID_FIELD_NAME].ToString());
            vueltaCompetitionFinished = (CareerTweetData.CompetitionFinished)int.Parse(entry[VUELTA_COMPETITION_END_CONDITION_ID_FIELD_NAME].ToString());
            stageTypeFinished = (CareerTweetData.StageTypeFinished)int.Parse(entry[STAGE_TYPE_CONDITION_ID_FIELD_NAME].ToString());
            displayedAsSecondTweet = int.Parse(entry[DISPLAYED_AS_SECOND_TWEET_FIELD_NAME].ToString()) == 1;
            probabilityOfDisplaying = int.Parse(entry[PROBABILITY_OF_APPEARANCE_AS_SECOND_TWEET_FILED_NAME].ToString());
        }
    }

    public int tweetId { get; private set; }
    public string messageLocId { get; private set; }
    public bool stageWonRequired { get; private set; }
    public bool stageObjReachedRequired { get; private set; }
    public bool stageAlmostLost { get; private set; }
    public bool stageAlmostWon { get; private set; }
    public CareerTweetData.CompetitionFinished firstCompetitionFinished { get; private set; }
    public CareerTweetData.CompetitionFinished tdfCompetitionFinished { get; private set; }
    public CareerTweetData.CompetitionFinished vueltaCompetitionFinished { get; private set; }
    public CareerTweetData.StageTypeFinished stageTypeFinished { get; private set; }
    public bool displayedAsSecondTweet { get; private set; }
    public int probabilityOfDisplaying { get; private set; }
    private List<string> availableAuthors { get; set; }

    /// <summary>
    /// Spaces are stripped so each name forms one hashtag: author "Blue Riders" and competition
    /// "Grand Loop" give "#BlueRiders #GrandLoop" inside the color and size tags.
    /// </summary>
    public string GetFormatedHashtags( string tweetAuthor, string competitionName ) {
        StringBuilder sb = new StringBuilder();
        sb.Append( "<color=#00A0FF><size=30>" );
        sb.Append( "#" );
        sb.Append( tweetAuthor.Replace(" ", String.Empty) );
        sb.Append( " #" );
        sb.Append( competitionName.Replace(" ", String.Empty) );
        sb.Append( "</size></color>" );
        return sb.ToString();
    }

    public string GetTweetAuthor( string closestEnemyTeam ) {
        // Random.Range with ints excludes the upper bound, so every listed author can be picked;
        // the placeholders {1} and {2} are resolved below.
        string author = availableAuthors[ UnityEngine.Random.Range( 0, availableAuthors.Count ) ];
        if (author == "{1}") {
            author = closestEnemyTeam;
        } else if (author == "{2}") {
            List<CyclistStaticData> rivals = GameDataManager.Instance.CyclistsStaticDataList.FindAll(cyclist => (cyclist.AvailableInShop && (cyclist.LeagueLevel == LeagueCategory.GOLD || cyclist.LeagueLevel == LeagueCategory.PLATINUM || cyclist.LeagueLevel == LeagueCategory.DIAMOND || cyclist.LeagueLevel == LeagueCategory.MASTER)));
            author = rivals[UnityEngine.Random.Range(0, rivals.Count)].Name;
        }
        return author;
    }

    public string GetTweetMessage( string playerTeamName, string closestEnemyTeam ) {
        // The localized text is a format string: {0} is the player's team and {1} the closest
        // rival team, both as colored @ mentions, and {2} and {3} are the two event hashtags.
        string message = LocalizationManager.Instance.GetLocalizedString( messageLocId );
        playerTeamName = "<color=#58C1FF>@" + playerTeamName + "</color>";
        closestEnemyTeam = "<color=#58C1FF>@" + closestEnemyTeam + "</color>";
        string tdfEventName = "<color=#58C1FF>#TourdeFrance</color>";
        string vueltaEventName = "<color=#58C1FF>#LaVuelta</color>";
        return String.Format(message, playerTeamName, closestEnemyTeam, tdfEventName, vueltaEventName);
    }
}
