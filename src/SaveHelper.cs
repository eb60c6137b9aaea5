/*
 * Turns each downloaded spreadsheet into static data through ConvertValue, which picks a
 * conversion by target type, recurses through lists and arrays, and falls back to MapObject for
 * classes. The loaders share two pieces of state. LinkWeather reads weatherConfigs while mapping,
 * and LoadPromotions reads promotionTriggers, so the weather configs must load before any table
 * with a WeatherId, and the triggers before the promotions. Some loaders also link tables passed
 * in, such as teams to riders. Stage maps are read from TMX text into heights, gates and messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;
using Selrolor.WheelOfFortune;
using TdF.ResourcesManagement;
using UnityEngine;

/// <summary>
/// Reads the static tables out of the downloaded spreadsheets and keeps the player's local saves.
/// A spreadsheet is a list of rows (Dictionary of column to value). A class that parses its own
/// rows is handed them; any other class gets each column set on the field or property of the same
/// name (case ignored). Nested lists and objects map onto list, array and class fields; a class
/// without a parameterless constructor is built through the constructor whose parameter names
/// (leading '_' ignored) are columns, or, from a list, by position.
/// </summary>
public static class SaveHelper
{
	/// <summary>
	/// Names passed to DownloadedSpreadsheetData.LoadSpreadsheet; each loader below reads one of
	/// them.
	/// </summary>
	public const string ENVIRONMENTS_SPREADSHEET = "tdf2016_static_environments";
	public const string WEATHER_CONFIGS_SPREADSHEET = "tdf2016_static_weather_configs";
	public const string JERSEYS_SPREADSHEET = "tdf2016_static_jerseys";
	public const string CYCLISTS_SPREADSHEET = "tdf2016_static_cyclists";
	public const string TEAMS_SPREADSHEET = "tdf2016_static_teams";
	public const string SELLING_REWARDS_SPREADSHEET = "tdf2016_static_selling_cyclists_rewards";
	public const string SELLING_MULTIPLIERS_SPREADSHEET = "tdf2016_static_selling_cyclists_multipliers";
	public const string SELLING_FOR_BIKE_SPREADSHEET = "tdf2016_static_selling_cyclists_rewards_for_bike";
	public const string ETAPE_GATE_TYPES_SPREADSHEET = "tdf2016_static_etape_gate_types";
	public const string AI_OBJECTIVES_SPREADSHEET = "tdf2016_static_ai_objectives";
	public const string COMPETITIONS_SPREADSHEET = "tdf2016_static_competitions";
	public const string ETAPES_SPREADSHEET = "tdf2016_static_etapes";
	public const string SEASONS_DIFFICULTIES_SPREADSHEET = "tdf2016_static_seasons_difficulties";
	public const string FAKE_PLAYERS_SPREADSHEET = "tdf2016_static_tournaments_fake_players";
	public const string LEVELS_SPREADSHEET = "tdf2016_static_levels";
	public const string TICKETS_SPREADSHEET = "tdf2016_static_tickets";
	public const string MULTI_REWARDS_SPREADSHEET = "tdf2016_static_multi_rewards_config";
	public const string COMPETITION_EVENTS_SPREADSHEET = "tdf2017_static_competition_events";
	public const string PACK_EVENTS_SPREADSHEET = "tdf2017_static_pack_events";
	public const string BIKE_PARTS_EVENTS_SPREADSHEET = "tdf2017_static_bike_parts_events";
	public const string DAILY_CHALLENGES_SPREADSHEET = "tdf2016_static_daily_challenges";
	public const string LEAGUES_SPREADSHEET = "tdf2017_static_leagues";
	public const string FLAGS_SPREADSHEET = "tdf2016_static_flags";
	public const string TUTORIALS_SPREADSHEET = "tdf2016_static_tutorials";
	public const string TWEETS_SPREADSHEET = "tdf2016_static_tweets";
	public const string CLAN_REWARDS_SPREADSHEET = "tdf2017_static_clan_rewards";
	public const string CLAN_EVENTS_SPREADSHEET = "tdf2017_static_clan_events";
	public const string MARKET_BIKEPARTS_SPREADSHEET = "tdf2017_static_market_bikeparts";
	public const string CUSTOM_MESSAGES_SPREADSHEET = "tdf2016_static_custom_messages";
	public const string DAILY_REWARDS_SPREADSHEET = "tdf2016_static_daily_rewards";
	public const string WOF_CONFIGS_SPREADSHEET = "tdf2017_static_wheel_of_fortune";
	public const string PROMOTION_TRIGGERS_SPREADSHEET = "tdf2016_static_promotion_triggers";
	public const string PROMOTIONS_SPREADSHEET = "tdf2016_static_promotions";
	public const string CLAN_IAP_PROMOTIONS_SPREADSHEET = "tdf2017_static_clan_iap_promotions";
	public const string STAFF_LEVELING_SPREADSHEET = "tdf2017_static_staff_leveling";
	public const string WEATHER_LEVELING_SPREADSHEET = "tdf2017_static_weather_leveling";
	public const string ACTION_LEVELING_SPREADSHEET = "tdf2017_static_action_leveling";
	public const string BOOSTERS_SPREADSHEET = "tdf2017_static_boosters";
	public const string UPGRADE_SLOTS_SPREADSHEET = "tdf2017_static_upgrade_slots";
	public const string UPGRADE_REQUIREMENTS_SPREADSHEET = "tdf2017_static_upgrade_requirements";
	public const string LOADING_HINTS_SPREADSHEET = "tdf2016_static_loading_hints";
	public const string GEARSCORES_SPREADSHEET = "tdf2017_static_gearscores";
	public const string MATCHMAKING_SPREADSHEET = "tdf2016_static_matchmaking";
	public const string REWARDS_CONFIG_SPREADSHEET = "tdf2017_static_rewards_config";
	public const string DAILY_TASKS_SPREADSHEET = "tdf2017_static_daily_tasks";
	public const string RATE_APP_SPREADSHEET = "tdf2016_static_rate_app";
	public const string SIMPLE_DATA_SPREADSHEET = "tdf2016_static_simple_data";

	/// <summary>
	/// The maps of the career stages, as Resources text (TMX).
	/// </summary>
	public const string MAPS_RESOURCES_PATH = "Data/Maps/";

	/// <summary>
	/// Appended to a tag to make its timestamp key, so a save under "X" keeps its timestamp under
	/// "X_timestamp".
	/// </summary>
	private const string TIMESTAMP_SUFFIX = "_timestamp";

	/// <summary>
	/// Filled by LoadWeatherConfigStaticData. Until then it is empty, and LinkWeather sets
	/// references to null.
	/// </summary>
	private static List<WeatherConfigStaticData> weatherConfigs = new List<WeatherConfigStaticData>();

	#region Player saves

	public static void SaveData(string tag, string data)
	{
		PlayerPrefs.SetString(tag, data);
		// Writes to disk at once instead of waiting for the application to quit.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Null when nothing was saved under the tag.
	/// </summary>
	public static string LoadData(string tag)
	{
		return PlayerPrefs.HasKey(tag) ? PlayerPrefs.GetString(tag) : null;
	}

	public static bool HasSavedData(string tag)
	{
		return PlayerPrefs.HasKey(tag);
	}

	public static void SaveTimestamp(string tag, string timestamp)
	{
		SaveData(tag + TIMESTAMP_SUFFIX, timestamp);
	}

	public static string LoadTimestamp(string tag)
	{
		return LoadData(tag + TIMESTAMP_SUFFIX);
	}

	#endregion

	#region Spreadsheet access and column mapping

	/// <summary>
	/// The rows of a downloaded spreadsheet; a missing one throws, so Load leaves
	/// StaticDataLoadedCorrectly false.
	/// </summary>
	public static List<Dictionary<string, object>> GetRows(string spreadsheetName)
	{
		List<object> rows = DownloadedSpreadsheetData.LoadSpreadsheet(spreadsheetName);
		if (rows == null)
		{
			throw new Exception("SaveHelper - spreadsheet not loaded: " + spreadsheetName);
		}
		// Every row must be a string-keyed dictionary; any other row makes the cast throw.
		return rows.Select(r => (Dictionary<string, object>)r).ToList();
	}

	public static List<T> LoadList<T>(string spreadsheetName)
	{
		// Each row goes through ConvertValue whole, so T's own mapping rules decide how its
		// columns are read.
		return GetRows(spreadsheetName).Select(r => (T)ConvertValue(r, typeof(T))).ToList();
	}

	/// <summary>
	/// Tries the conversions in order. Null gives the type's default. A value already of the type
	/// is kept, unless it is a list or dictionary, which must still be mapped. Object and
	/// Dictionary targets keep the raw value, and Nullable unwraps. Then come string, enum, bool,
	/// DateTime, numbers, Color, ItemsCollection, arrays and List&lt;&gt;, with MapObject last for
	/// any other class.
	/// </summary>
	public static object ConvertValue(object value, Type type)
	{
		if (value == null)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		if (type.IsInstanceOfType(value) && !(value is IList) && !(value is IDictionary))
		{
			return value;
		}
		if (type == typeof(object) || type == typeof(Dictionary<string, object>))
		{
			return value;
		}
		Type nullable = Nullable.GetUnderlyingType(type);
		if (nullable != null)
		{
			return ConvertValue(value, nullable);
		}
		if (type == typeof(string))
		{
			// A list becomes its items joined with commas: [1, 2] gives "1,2".
			return value is IList ? string.Join(",", ((IList)value).Cast<object>()) : Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		if (type.IsEnum)
		{
			string s = Convert.ToString(value, CultureInfo.InvariantCulture);
			long number;
			// A number is taken as the enum's value, and anything else as a member name with case
			// ignored; an unknown name throws.
			return long.TryParse(s, out number) ? Enum.ToObject(type, number) : Enum.Parse(type, s, true);
		}
		if (type == typeof(bool))
		{
			string s = Convert.ToString(value, CultureInfo.InvariantCulture).Trim().ToLowerInvariant();
			// Only 1, true and yes count as true, in any case and with spaces trimmed; everything
			// else, "no" or 2 included, is false.
			return s == "1" || s == "true" || s == "yes";
		}
		if (type == typeof(DateTime))
		{
			if (value is long)
			{
				// A long is read as Unix seconds in UTC. Any other value is parsed as text and
				// taken as UTC when it names no zone.
				return DateTimeOffset.FromUnixTimeSeconds((long)value).UtcDateTime;
			}
			return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}
		if (type.IsPrimitive || type == typeof(decimal))
		{
			string s = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
			if (s.Length == 0)
			{
				// An empty cell gives zero.
				return Activator.CreateInstance(type);
			}
			if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
			{
				// Parsed with the invariant culture, so the decimal point is ".".
				return Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
			}
			// Integer types round the parsed double half to even: "2.5" gives 2, "3.5" gives 4 and
			// "2.6" gives 3.
			return Convert.ChangeType(Math.Round(double.Parse(s, CultureInfo.InvariantCulture)), type, CultureInfo.InvariantCulture);
		}
		if (type == typeof(Color))
		{
			return ParseColor(value.ToString());
		}
		if (type == typeof(ItemsCollection))
		{
			return ToItemsCollection(value);
		}
		if (type.IsArray)
		{
			// Elements are converted one by one to the element type, so a comma-separated string
			// can fill an array as well.
			Type element = type.GetElementType();
			IList items = ToList(value);
			Array convertedArray = Array.CreateInstance(element, items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				convertedArray.SetValue(ConvertValue(items[i], element), i);
			}
			return convertedArray;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			Type element = type.GetGenericArguments()[0];
			// Built through Activator so any List<T> works, and each element goes back through
			// ConvertValue.
			IList list = (IList)Activator.CreateInstance(type);
			foreach (object item in ToList(value))
			{
				list.Add(ConvertValue(item, element));
			}
			return list;
		}
		return MapObject(value, type);
	}

	/// <summary>
	/// A list value, or a comma separated string (an empty string is an empty list).
	/// </summary>
	private static IList ToList(object value)
	{
		if (value is IList)
		{
			return (IList)value;
		}
		// Brackets around the text are dropped: "[3, 5]" gives the strings "3" and "5", which
		// ConvertValue then turns into numbers.
		string s = value.ToString().Trim().TrimStart('[').TrimEnd(']');
		return s.Length == 0 ? new List<object>() : s.Split(',').Select(p => (object)p.Trim()).ToList();
	}

	/// <summary>
	/// Builds a class from a value. A type with a Dictionary constructor parses the row itself, and
	/// a list value fills a constructor by position. Otherwise the parameterless constructor, or
	/// one whose parameters are named after columns, builds the object, and every column is then
	/// set on a matching member. Weather links are added last.
	/// </summary>
	private static object MapObject(object value, Type type)
	{
		Dictionary<string, object> row = value as Dictionary<string, object>;
		object result;
		if (type.IsAbstract || type.IsInterface)
		{
			// An abstract element type is filled with its one concrete class of the game's own.
			type = type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
		}
		// A constructor taking the whole row wins over member mapping, and its result gets no
		// weather link.
		if (row != null && type.GetConstructor(new[] { typeof(Dictionary<string, object>) }) != null)
		{
			return Activator.CreateInstance(type, row);
		}
		if (row == null && value is IList)
		{
			result = ConstructByPosition((IList)value, type);
			return LinkWeather(result);
		}
		// A plain scalar cannot fill a class, so mapping stops with an exception naming the value
		// and the type.
		if (row == null)
		{
			throw new Exception("SaveHelper - can't map " + value + " onto " + type.Name);
		}
		if (type.GetConstructor(Type.EmptyTypes) != null)
		{
			result = Activator.CreateInstance(type);
		}
		else
		{
			// The constructor gets the columns it names, and the loop below still sets those same
			// columns on any matching public members.
			result = ConstructByNames(row, type);
		}
		// Because every column is set after construction, a public field or settable property ends
		// with the column's converted value even when a constructor took that column too.
		foreach (KeyValuePair<string, object> column in row)
		{
			SetMember(result, column.Key, column.Value);
		}
		return LinkWeather(result);
	}

	private static object ConstructByNames(Dictionary<string, object> row, Type type)
	{
		// Copied into a dictionary that ignores case, so parameter names match columns whatever
		// their case.
		var keys = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
		// Largest constructor first, so the one using the most columns wins. A parameter fits when
		// its name without leading underscores is a column, or when it has a default. With columns
		// Id and Name, (int _id, string name) is picked over (int id).
		foreach (ConstructorInfo ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
		{
			ParameterInfo[] parameters = ctor.GetParameters();
			if (parameters.All(p => keys.ContainsKey(p.Name.TrimStart('_')) || p.HasDefaultValue))
			{
				object[] args = parameters.Select(p => keys.ContainsKey(p.Name.TrimStart('_')) ? ConvertValue(keys[p.Name.TrimStart('_')], p.ParameterType) : p.DefaultValue).ToArray();
				return ctor.Invoke(args);
			}
		}
		throw new Exception("SaveHelper - no constructor of " + type.Name + " matches the columns " + string.Join(",", row.Keys));
	}

	private static object ConstructByPosition(IList values, Type type)
	{
		foreach (ConstructorInfo ctor in type.GetConstructors())
		{
			ParameterInfo[] parameters = ctor.GetParameters();
			// A constructor fits when it has at least as many parameters as there are values and
			// every extra parameter has a default. They are tried in reflection order, so of
			// several fits the first found is used. [1, 2] fits (int a, int b, int c = 0) with c =
			// 0.
			if (parameters.Length >= values.Count && parameters.Skip(values.Count).All(p => p.HasDefaultValue))
			{
				object[] args = parameters.Select((p, i) => i < values.Count ? ConvertValue(values[i], p.ParameterType) : p.DefaultValue).ToArray();
				return ctor.Invoke(args);
			}
		}
		throw new Exception("SaveHelper - no constructor of " + type.Name + " takes " + values.Count + " values");
	}

	/// <summary>
	/// Columns without a matching field or settable property are left for the caller.
	/// </summary>
	private static void SetMember(object target, string name, object value)
	{
		// Only public instance members are set, and names match with case ignored, so a column
		// "cyclistid" fills CyclistId.
		const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
		Type type = target.GetType();
		FieldInfo field = type.GetField(name, flags);
		// A readonly field is skipped and, like a missing field, falls through to a property of
		// the same name.
		if (field != null && !field.IsInitOnly)
		{
			field.SetValue(target, ConvertValue(value, field.FieldType));
			return;
		}
		PropertyInfo property = type.GetProperty(name, flags);
		// Indexers and properties without a public setter are skipped.
		if (property != null && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0)
		{
			property.SetValue(target, ConvertValue(value, property.PropertyType));
		}
	}

	/// <summary>
	/// Anything with a WeatherId gets its WeatherConfigReference from the weather configs table.
	/// </summary>
	private static object LinkWeather(object target)
	{
		// GetField without flags finds only public fields, so both must be public to be linked.
		FieldInfo id = target.GetType().GetField("WeatherId");
		FieldInfo reference = target.GetType().GetField("WeatherConfigReference");
		if (id != null && reference != null && reference.FieldType == typeof(WeatherConfigStaticData))
		{
			int weatherId = Convert.ToInt32(id.GetValue(target));
			// An id with no matching config falls back to the first config, and to null only while
			// no configs are loaded.
			reference.SetValue(target, weatherConfigs.Find(w => w.WeatherId == weatherId) ?? (weatherConfigs.Count > 0 ? weatherConfigs[0] : null));
		}
		return target;
	}

	/// <summary>
	/// "#RRGGBB" or "#RRGGBBAA".
	/// </summary>
	private static Color ParseColor(string hex)
	{
		// Each pair of hex digits is one channel over 255: "#FF8000" gives red 1, green about 0.5,
		// blue 0 and alpha 1.
		hex = hex.TrimStart('#');
		float r = Convert.ToInt32(hex.Substring(0, 2), 16) / 255f;
		float g = Convert.ToInt32(hex.Substring(2, 2), 16) / 255f;
		float b = Convert.ToInt32(hex.Substring(4, 2), 16) / 255f;
		float a = hex.Length >= 8 ? Convert.ToInt32(hex.Substring(6, 2), 16) / 255f : 1f;
		return new Color(r, g, b, a);
	}

	/// <summary>
	/// From an object of item label to amount, or text of "label":amount pairs.
	/// </summary>
	private static ItemsCollection ToItemsCollection(object value)
	{
		var items = new ItemsCollection();
		Dictionary<string, object> dict = value as Dictionary<string, object>;
		if (dict == null)
		{
			string text = value.ToString().Trim();
			if (text.Length == 0)
			{
				return items;
			}
			// Text without braces is wrapped in them so the spreadsheet parser reads one object;
			// "A":2 becomes {"A":2}, and the first parsed value is used.
			dict = (Dictionary<string, object>)DownloadedSpreadsheetData.ParseSpreadsheet(text.StartsWith("{") ? text : "{" + text + "}")[0];
		}
		foreach (KeyValuePair<string, object> item in dict)
		{
			// Amounts go through ConvertValue, so text amounts are accepted and fractional ones
			// round to whole units.
			items.Add(item.Key, (uint)ConvertValue(item.Value, typeof(uint)));
		}
		return items;
	}

	#endregion

	#region Static tables

	public static List<string> LoadStaticAvailableEnvironmentsNames()
	{
		// Only the Name column of each row is kept.
		return GetRows(ENVIRONMENTS_SPREADSHEET).Select(r => r["Name"].ToString()).ToList();
	}

	public static List<WeatherConfigStaticData> LoadWeatherConfigStaticData()
	{
		// Stored as well as returned, because LinkWeather looks configs up here while later tables
		// are mapped.
		weatherConfigs = LoadList<WeatherConfigStaticData>(WEATHER_CONFIGS_SPREADSHEET);
		return weatherConfigs;
	}

	public static List<JerseyStaticData> LoadStaticJerseysData()
	{
		return LoadList<JerseyStaticData>(JERSEYS_SPREADSHEET);
	}

	public static List<CyclistStaticData> LoadStaticCyclistsData()
	{
		return LoadList<CyclistStaticData>(CYCLISTS_SPREADSHEET);
	}

	/// <summary>
	/// Teams link to their riders and jersey by id, and each rider links back to its team.
	/// </summary>
	public static List<TeamStaticData> LoadStaticTeamsData(List<CyclistStaticData> cyclists, List<JerseyStaticData> jerseys)
	{
		List<TeamStaticData> teams = LoadList<TeamStaticData>(TEAMS_SPREADSHEET);
		foreach (TeamStaticData team in teams)
		{
			// A team whose JerseyId matches no jersey gets a null reference.
			team.JerseyStaticDataReference = jerseys.Find(j => j.JerseyDataId == team.JerseyId);
			team.CyclistsStaticDataReferencesList = new List<CyclistStaticData>();
			// Unknown rider ids are skipped. A rider listed by two teams ends with the later team
			// as its TeamStaticDataReference.
			foreach (int cyclistId in team.CyclistsIds)
			{
				CyclistStaticData cyclist = cyclists.Find(c => c.CyclistId == cyclistId);
				if (cyclist != null)
				{
					cyclist.TeamStaticDataReference = team;
					team.CyclistsStaticDataReferencesList.Add(cyclist);
				}
			}
		}
		return teams;
	}

	public static List<SellingCyclistsRewardsStaticData> LoadSellingCyclistsRewards()
	{
		return LoadList<SellingCyclistsRewardsStaticData>(SELLING_REWARDS_SPREADSHEET);
	}

	public static List<SellingCyclistsRewardsMultipliersStaticData> LoadSellingCyclistsRewardsMultipliers()
	{
		return LoadList<SellingCyclistsRewardsMultipliersStaticData>(SELLING_MULTIPLIERS_SPREADSHEET);
	}

	public static List<SellingCyclistsRewardsForBikeStaticData> LoadSellingCyclistsRewardsForBike()
	{
		return LoadList<SellingCyclistsRewardsForBikeStaticData>(SELLING_FOR_BIKE_SPREADSHEET);
	}

	/// <summary>
	/// Keyed by the competition type's number.
	/// </summary>
	public static Dictionary<int, EtapeGateTypeStaticData> LoadStaticEtapeGateTypesData()
	{
		// Two rows with the same competition type make ToDictionary throw.
		return LoadList<EtapeGateTypeStaticData>(ETAPE_GATE_TYPES_SPREADSHEET).ToDictionary(g => (int)g.CompetitionTypeId);
	}

	public static List<CyclistAIObjectiveStaticData> LoadCyclistAIObjectiveStaticDataList()
	{
		return LoadList<CyclistAIObjectiveStaticData>(AI_OBJECTIVES_SPREADSHEET);
	}

	/// <summary>
	/// Competitions in their Order, each with its stages in stage-number order.
	/// </summary>
	public static CareerStaticData LoadStaticCareerData()
	{
		var career = new CareerStaticData();
		List<EtapeStaticData> etapes = LoadList<EtapeStaticData>(ETAPES_SPREADSHEET);
		foreach (CompetitionStaticData competition in LoadList<CompetitionStaticData>(COMPETITIONS_SPREADSHEET).OrderBy(c => c.Order))
		{
			// TypeRawValue keeps the enum's number next to the enum itself.
			competition.TypeRawValue = (int)competition.Type;
			competition.EtapeStaticDataList = etapes.FindAll(e => e.CompetitionId == competition.CompetitionId).OrderBy(e => e.EtapeNumber).ToList();
			career.Competitions.Add(competition);
		}
		return career;
	}

	public static List<float> LoadCareerSeasonsDifficulties()
	{
		// Reads only the Difficulty column, one float per row in sheet order.
		return GetRows(SEASONS_DIFFICULTIES_SPREADSHEET).Select(r => (float)ConvertValue(r["Difficulty"], typeof(float))).ToList();
	}

	public static List<MultiplayerPlayerStaticData> LoadStaticTournamentsFakePlayersData()
	{
		return LoadList<MultiplayerPlayerStaticData>(FAKE_PLAYERS_SPREADSHEET);
	}

	public static LevelStaticData LoadLevelStaticData()
	{
		// The levels table parses its own rows, so they are passed on as plain objects.
		return new LevelStaticData(GetRows(LEVELS_SPREADSHEET).Cast<object>().ToList());
	}

	public static TicketsStaticData LoadTicketsStaticData()
	{
		// Only the first row is used, and an empty sheet throws.
		return LoadList<TicketsStaticData>(TICKETS_SPREADSHEET)[0];
	}

	public static List<MultiRewardsConfig> LoadMultiRewardsConfig()
	{
		return LoadList<MultiRewardsConfig>(MULTI_REWARDS_SPREADSHEET);
	}

	public static List<MultiEventStaticData> LoadEventsStaticData(string spreadsheetName)
	{
		return LoadList<MultiEventStaticData>(spreadsheetName);
	}

	public static List<CompetitionEventStaticData> LoadCompetitionEventsStaticData()
	{
		return LoadList<CompetitionEventStaticData>(COMPETITION_EVENTS_SPREADSHEET);
	}

	public static List<PackEventStaticData> LoadPackEventsStaticData()
	{
		return LoadList<PackEventStaticData>(PACK_EVENTS_SPREADSHEET);
	}

	public static List<BikePartsEventStaticData> LoadBikePartsEventsStaticData()
	{
		return LoadList<BikePartsEventStaticData>(BIKE_PARTS_EVENTS_SPREADSHEET);
	}

	public static List<DailyChallengeStaticData> LoadDailyChallengesStaticData()
	{
		return LoadList<DailyChallengeStaticData>(DAILY_CHALLENGES_SPREADSHEET);
	}

	public static List<PlayliveLeagueStaticData> LoadLeagueStaticDataList()
	{
		return LoadList<PlayliveLeagueStaticData>(LEAGUES_SPREADSHEET);
	}

	public static List<string> LoadFlagsStaticDataList()
	{
		return GetRows(FLAGS_SPREADSHEET).Select(r => r["Flag"].ToString()).ToList();
	}

	/// <summary>
	/// One tutorial per type, its steps in step order.
	/// </summary>
	public static List<TutorialStaticData> LoadTutorialsStaticDataList()
	{
		// Steps are grouped by TutorialType, and the groups keep the order in which each type
		// first appears in the sheet.
		return LoadList<TutorialStepStaticData>(TUTORIALS_SPREADSHEET)
			.GroupBy(s => s.TutorialType)
			.Select(g => new TutorialStaticData { Steps = g.OrderBy(s => s.StepNumber).ToList() })
			.ToList();
	}

	public static List<CareerTweetData> LoadTweetsStaticData()
	{
		return LoadList<CareerTweetData>(TWEETS_SPREADSHEET);
	}

	public static List<ClanRewardStaticData> LoadClanRewardData()
	{
		return LoadList<ClanRewardStaticData>(CLAN_REWARDS_SPREADSHEET);
	}

	public static List<ClanEventStaticData> LoadClanEventsData()
	{
		return LoadList<ClanEventStaticData>(CLAN_EVENTS_SPREADSHEET);
	}

	public static List<BikePartMarketData> LoadAmountOfMarketBikepartsPerRequest()
	{
		return LoadList<BikePartMarketData>(MARKET_BIKEPARTS_SPREADSHEET);
	}

	public static List<CustomMessageData> LoadCustomMessages()
	{
		return LoadList<CustomMessageData>(CUSTOM_MESSAGES_SPREADSHEET);
	}

	public static List<DailyRewardData> LoadDailyRewardList()
	{
		return LoadList<DailyRewardData>(DAILY_REWARDS_SPREADSHEET);
	}

	/// <summary>
	/// The wheel's slices are the game's own rewards (WoFRewardTdF), which know their kind by name.
	/// </summary>
	public static List<WoFConfiguration> LoadWheelOfFortuneConfigs()
	{
		var configs = new List<WoFConfiguration>();
		foreach (Dictionary<string, object> row in GetRows(WOF_CONFIGS_SPREADSHEET))
		{
			// These columns are read by hand in lower case and passed to constructors. Probability
			// goes through ConvertValue, so a text or integer cell still gives a float.
			List<WoFReward> rewards = ((IList)row["RewardsList"]).Cast<Dictionary<string, object>>()
				.Select(r => (WoFReward)new WoFRewardTdF(Convert.ToInt32(r["order"]), r["name"].ToString(), Convert.ToInt32(r["quantity"]), (float)ConvertValue(r["probability"], typeof(float))))
				.ToList();
			// The type cell may be a number or a WoFConfigType name; either way it is passed on as
			// its number.
			configs.Add(new WoFConfiguration(Convert.ToInt32(row["id"]), (int)(WoFConfigType)ConvertValue(row["type"], typeof(WoFConfigType)), rewards,
				Convert.ToInt32(row["priceInTokens"]), Convert.ToInt32(row["conditionRarity"]), Convert.ToInt32(row["conditionRarityAmount"])));
		}
		return configs;
	}

	/// <summary>
	/// Filled by LoadPromotionsTriggersData. LoadPromotions links against whatever this holds at
	/// the time, so if the triggers are not loaded first, promotions get no triggers.
	/// </summary>
	private static List<PromotionTriggerStaticData> promotionTriggers = new List<PromotionTriggerStaticData>();

	public static List<PromotionTriggerStaticData> LoadPromotionsTriggersData()
	{
		promotionTriggers = LoadList<PromotionTriggerStaticData>(PROMOTION_TRIGGERS_SPREADSHEET);
		return promotionTriggers;
	}

	/// <summary>
	/// A promotion's "TriggerIds" column names the triggers it starts on.
	/// </summary>
	public static List<PromotionStaticData> LoadPromotionsData()
	{
		return LoadPromotions<PromotionStaticData>(PROMOTIONS_SPREADSHEET);
	}

	public static List<ClanIAPPromotionStaticData> LoadClanIAPPromotionsData()
	{
		return LoadPromotions<ClanIAPPromotionStaticData>(CLAN_IAP_PROMOTIONS_SPREADSHEET);
	}

	private static List<T> LoadPromotions<T>(string spreadsheetName) where T : PromotionStaticData
	{
		var promotions = new List<T>();
		foreach (Dictionary<string, object> row in GetRows(spreadsheetName))
		{
			// The row is mapped as usual first, and the trigger links are added afterwards.
			T promotion = (T)ConvertValue(row, typeof(T));
			// TriggerIds may be a list or a comma-separated string such as "3,7", and a row
			// without the column gets no triggers. Ids with no loaded trigger are dropped.
			List<int> triggerIds = row.ContainsKey("TriggerIds") ? (List<int>)ConvertValue(row["TriggerIds"], typeof(List<int>)) : new List<int>();
			promotion.PromotionTriggerStaticDataReferenceList = promotionTriggers.FindAll(t => triggerIds.Contains(t.TriggerId));
			promotions.Add(promotion);
		}
		return promotions;
	}

	public static List<StaffLevelingStaticData> LoadStaffLevelingStaticData()
	{
		return LoadList<StaffLevelingStaticData>(STAFF_LEVELING_SPREADSHEET);
	}

	public static List<WeatherLevelingStaticData> LoadWeatherUpgradesStaticData()
	{
		return LoadList<WeatherLevelingStaticData>(WEATHER_LEVELING_SPREADSHEET);
	}

	public static List<ActionLevelingStaticData> LoadActionLevelingStaticData()
	{
		return LoadList<ActionLevelingStaticData>(ACTION_LEVELING_SPREADSHEET);
	}

	public static List<BoosterStaticData> LoadBoostersStaticData()
	{
		return LoadList<BoosterStaticData>(BOOSTERS_SPREADSHEET);
	}

	public static List<UpgradeSlotRequirementsStaticData> LoadUpgradeSlotsRequirementsStaticData()
	{
		return LoadList<UpgradeSlotRequirementsStaticData>(UPGRADE_SLOTS_SPREADSHEET);
	}

	/// <summary>
	/// One row per upgrade level; its "Target" column ("RIDER" or "BIKE") says which list it
	/// goes to, and each list is in level order.
	/// </summary>
	public static void LoadUpgradeRequirements(List<UpgradeRequirementsListData> riderRequirements, List<UpgradeRequirementsListData> bikeRequirements)
	{
		// Rows are sorted by Level before they are split. Any Target other than BIKE, in any case,
		// goes to the rider list.
		foreach (Dictionary<string, object> row in GetRows(UPGRADE_REQUIREMENTS_SPREADSHEET).OrderBy(r => Convert.ToInt32(r["Level"])))
		{
			var requirements = (UpgradeRequirementsListData)ConvertValue(row, typeof(UpgradeRequirementsListData));
			(row["Target"].ToString().ToUpperInvariant() == "BIKE" ? bikeRequirements : riderRequirements).Add(requirements);
		}
	}

	public static List<string> LoadLoadingHints()
	{
		// Only the Hint column is kept.
		return GetRows(LOADING_HINTS_SPREADSHEET).Select(r => r["Hint"].ToString()).ToList();
	}

	public static List<CyclistGearscoreStaticData> LoadCyclistActionGearscore()
	{
		return LoadList<CyclistGearscoreStaticData>(GEARSCORES_SPREADSHEET);
	}

	public static List<MatchmakingSystemStaticData> LoadMatchmakingSystemsDataList()
	{
		return LoadList<MatchmakingSystemStaticData>(MATCHMAKING_SPREADSHEET);
	}

	public static List<RewardsConfigStaticData> LoadRewardsConfigDataList()
	{
		return LoadList<RewardsConfigStaticData>(REWARDS_CONFIG_SPREADSHEET);
	}

	public static List<DailyTasksStaticData> LoadDailyTasksDataList()
	{
		return LoadList<DailyTasksStaticData>(DAILY_TASKS_SPREADSHEET);
	}

	public static List<RateAppConditionStaticData> LoadRateAppConditions()
	{
		return LoadList<RateAppConditionStaticData>(RATE_APP_SPREADSHEET);
	}

	public static List<SimpleDataStaticData> LoadSimpleDataList()
	{
		return LoadList<SimpleDataStaticData>(SIMPLE_DATA_SPREADSHEET);
	}

	#endregion

	#region Stage maps

	/// <summary>
	/// Reads the stage's map (Resources/Data/Maps/MapFileName) for its gates and messages.
	/// </summary>
	public static void LoadStaticEtapeGatesAndMessages(EtapeStaticData etape)
	{
		// The path is given without an extension. A missing asset, or one that is not text, throws
		// an exception naming the stage.
		TextAsset map = UnityEngine.Resources.Load(MAPS_RESOURCES_PATH + etape.MapFileName) as TextAsset;
		if (map == null)
		{
			throw new Exception("SaveHelper - no map " + etape.MapFileName + " for stage " + etape.EtapeId);
		}
		LoadStaticEtapeGatesAndMessages(etape, map.text);
	}

	/// <summary>
	/// The map is TMX: a layer of width x 5 tiles in CSV, row 0 the road (see
	/// MapRoadType_TMXMapping), row 1 the gates (tile value = EtapeGateType); objects give the
	/// messages, and the MAPINFO object the length in km. The road becomes RawData, a height per
	/// tile; a stage without a finish-line gate gets one on its last tile.
	/// </summary>
	public static void LoadStaticEtapeGatesAndMessages(EtapeStaticData etape, string mapText)
	{
		var xml = new XmlDocument();
		xml.LoadXml(mapText);
		XmlElement mapNode = xml.DocumentElement;
		int width = int.Parse(mapNode.GetAttribute("width"), CultureInfo.InvariantCulture);
		int tileWidth = int.Parse(mapNode.GetAttribute("tilewidth"), CultureInfo.InvariantCulture);
		// The layer's CSV is split into lines with blank lines dropped, so csvRows[0] is the first
		// non-empty line.
		string[] csvRows = mapNode.SelectSingleNode("layer/data").InnerText.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		// Trailing commas are trimmed before splitting so no empty last tile appears.
		string[] road = csvRows[0].Trim().TrimEnd(',').Split(',');
		string[] gates = csvRows.Length > 1 ? csvRows[1].Trim().TrimEnd(',').Split(',') : new string[0];

		foreach (XmlElement info in mapNode.SelectNodes("objectgroup/object[@name='MAPINFO']/properties/property[@name='RealKilometersLength']"))
		{
			// The map's length fills DistanceKM only when the stage has none of its own, that is 0
			// or less.
			if (etape.DistanceKM <= 0)
			{
				etape.DistanceKM = float.Parse(info.GetAttribute("value"), CultureInfo.InvariantCulture);
			}
		}
		// Kilometres per tile: 120 km over 600 tiles gives 0.2. A width of zero gives 0 instead of
		// dividing by zero.
		float kmPerTile = width > 0 ? etape.DistanceKM / width : 0f;

		etape.RawData = new int[road.Length];
		int height = 0;
		// Height is a running sum: light climbs add 1 and hard ones 2, descents take off the same,
		// and other tiles add nothing. A light climb, a flat tile and a hard climb give heights 1,
		// 1 and 3.
		for (int x = 0; x < road.Length; x++)
		{
			switch (MapRoadType_TMXMapping.GetMapRoadType(road[x].Trim()))
			{
				case MapRoadType.LIGHT_ASC: height += 1; break;
				case MapRoadType.HARD_ASC: height += 2; break;
				case MapRoadType.LIGHT_DESC: height -= 1; break;
				case MapRoadType.HARD_DESC: height -= 2; break;
			}
			etape.RawData[x] = height;
		}

		var gateList = new List<EtapeGateStaticData>();
		for (int x = 0; x < gates.Length; x++)
		{
			int value;
			// A gate cell must be a non-zero number defined in EtapeGateType; anything else counts
			// as an empty tile.
			if (int.TryParse(gates[x].Trim(), out value) && value != 0 && Enum.IsDefined(typeof(EtapeGateType), value))
			{
				var gate = new EtapeGateStaticData
				{
					Type = (EtapeGateType)value,
					TilePosition = x,
					IsFinishLine = value == (int)EtapeGateType.GATE_TYPE_FINISH_LINE,
					EtapeStaticDataReference = etape
				};
				gate.Name = gate.IsMountainGate() ? "ID_GATE_MOUNTAIN" : (gate.IsSprintGate() ? "ID_GATE_SPRINT" : gate.Type.ToString());
				if (gate.IsMountainGate())
				{
					// The climb is the run of ascending tiles up to the gate.
					int start = x;
					// Walks back while each tile is higher than the one before it, so a flat or
					// falling tile ends the climb.
					while (start > 0 && etape.RawData[start - 1] < etape.RawData[start])
					{
						start--;
					}
					// Heights 0, 1, 3, 4 with the gate on the last tile give start 0, a length of
					// 3 tiles times kmPerTile, and a percentage of (4 − 0) × 4 / 3 ≈ 5.3. A gate
					// with no climb before it gets 0 for both.
					gate.SummitLength = (x - start) * kmPerTile;
					gate.SummitPercentage = x > start ? (etape.RawData[x] - etape.RawData[start]) * 4f / (x - start) : 0f;
				}
				gateList.Add(gate);
			}
		}
		// The added gate sits on the larger of the map width and the road length, minus one.
		if (!gateList.Exists(g => g.IsFinishLine))
		{
			gateList.Add(new EtapeGateStaticData
			{
				Type = EtapeGateType.GATE_TYPE_FINISH_LINE,
				Name = "ID_GATE_FINISH",
				TilePosition = Math.Max(width, road.Length) - 1,
				IsFinishLine = true,
				EtapeStaticDataReference = etape
			});
		}
		etape.EtapeGatesStaticData = gateList.ToArray();
		// Gates are in tile order, with any added gate last, so with several finish lines the last
		// one is used.
		etape.LastGateStaticData = gateList.Last(g => g.IsFinishLine);

		var messages = new List<EtapeMessageStaticData>();
		foreach (XmlElement mapObject in mapNode.SelectNodes("objectgroup/object"))
		{
			// MAPINFO only carries the length, so it is not a message.
			if (mapObject.GetAttribute("name") == "MAPINFO")
			{
				continue;
			}
			XmlElement tag = mapObject.SelectSingleNode("properties/property[@name='name']") as XmlElement;
			// An object's "name" property, when present, is its localisation tag; otherwise its
			// object name is used. Its x in pixels over tilewidth, truncated and never below 0, is
			// the tile: x 96 with 32-pixel tiles is tile 3.
			messages.Add(new EtapeMessageStaticData
			{
				Name = mapObject.GetAttribute("name"),
				LocalizationTag = tag != null ? tag.GetAttribute("value") : mapObject.GetAttribute("name"),
				TilePosition = (int)Math.Max(0f, float.Parse(mapObject.GetAttribute("x"), CultureInfo.InvariantCulture) / tileWidth)
			});
		}
		etape.EtapeMessagesStaticData = messages.ToArray();
	}

	#endregion
}
