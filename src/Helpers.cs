/*
 * Static grab-bag of helpers used across the game, in several groups. There are string and number
 * parsing, JSON through one lazily built serializer, colour and text formatting, and localization
 * keys looked up through LocalizationManager. Jersey, speciality and skill lookups switch on the
 * cyclist, competition and action enums. There are also bike parameter getters, RectTransform
 * resets, gzip round-trips, restart flows that reset loading flags and reload the start scene, and
 * an Android-only free-space query. Most methods are independent and keep no state. The only
 * shared state is the cached serializer, which every JSON helper reaches through the JSONUtility
 * getter.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Linq;
using Selrolor.Playlive.Entities;
using System.Globalization;
using TdF.Localization;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using TdF.FileManagement;
using TdF.ResourcesManagement.Loading;
using UnityEngine.UI;
using System.IO.Compression;
using Selrolor.TdF;

public static class Helpers {

    /// <summary>
    /// Backing field for JSONUtility. It is public, so any non-null value assigned from elsewhere
    /// is reused by the getter in place of a freshly built serializer.
    /// </summary>
    public static Selrolor.Playlive.Protocol.JSONProtocolSerializer _JSONUtility = null;

    /// <summary>
    /// Lazy accessor: it builds the serializer on first use and returns the same instance on later
    /// calls, so DeserializeSingle and SerializeSingle share one object.
    /// </summary>
    public static Selrolor.Playlive.Protocol.JSONProtocolSerializer JSONUtility {
        get {
            if (_JSONUtility != null)
                return _JSONUtility;

            _JSONUtility = new Selrolor.Playlive.Protocol.JSONProtocolSerializer();

            return _JSONUtility;
        }
    }

    /// <summary>
    /// One JSON object from a string, e.g. a value kept in a profile property.
    /// </summary>
    public static IDictionary<string, object> DeserializeSingle(this string json) {
        // The explicit cast throws InvalidCastException if the serializer returns something other
        // than a dictionary, for example when the JSON text is an array.
        return (IDictionary<string, object>)JSONUtility.DeserializeSingle(json);
    }

    public static string SerializeSingle(this IDictionary<string, object> properties) {
        return JSONUtility.Serialize(properties);
    }

    /// <summary>
    /// Only English switches distances to miles; every other language keeps kilometres.
    /// </summary>
    public static bool ShouldDisplayMilesNotKilometers() => LocalizationManager.Instance.CurrentLanguage == Language.ENGLISH;
    
    /// <summary>
    /// Uses a fixed divisor of 1.61, so 100 km shows as about 62.1 miles when the current language
    /// is English and stays 100 otherwise.
    /// </summary>
    public static float KilometersInMilesIfNecessary(float value) => ShouldDisplayMilesNotKilometers() ? value / 1.61f : value;

    /// <summary>
    /// Strict parse of a comma-separated list such as "1,2,3" into [1,2,3]. A null text, or any
    /// entry that is not an integer, throws instead of being skipped.
    /// </summary>
    public static int[] ParseStringToIntArray(string text) {
        var stringValues = text.Split(',');
        var intValues = new int[stringValues.Length];

        for (int i = 0; i < stringValues.Length; i++) {
            intValues[i] = Convert.ToInt32(stringValues[i]);
        }

        return intValues;
    }

    /// <summary>
    /// Returns null when the text has no comma, so a lone value like "a" gives null rather than a
    /// one-item list. "a,b" gives ["a","b"], and "a," gives ["a",""].
    /// </summary>
    public static List<string> ReadStringAsListOfStrings(string sourceValue) {
        if (sourceValue.Contains(",")) {
            string[] listValuesArray = sourceValue.Split(',');
            if (listValuesArray != null && listValuesArray.Length > 0) {
                return listValuesArray.ToList();
            }
        }

        return null;
    }

    /// <summary>
    /// Lenient variant of ParseStringToIntArray. For example, "1,x,3" gives [1,0,3] because
    /// unparsable entries become 0, and "7" gives [7].
    /// </summary>
    public static int[] TryParseStringToIntArray(string text) {
        // Texts of two or more characters always go through the split path, so "12" is parsed
        // there as [12].
        if (text != null && text.Length > 1) {
            string[] stringValues = text.Split(',');
            int[] intValues = new int[stringValues.Length];

            for (int i = 0; i < stringValues.Length; i++) {
                int value = 0;
                int.TryParse(stringValues[i], out value);

                intValues[i] = value;
            }

            return intValues;
        } else if (text != null) {
            int value = 0;

            if (int.TryParse(text, out value)) {
                return new int[] {
                    value
                };
            } else {
                return null;
            }
        } else {
            return null;
        }
    }

    public static string GetInitialPackFileName() {
        // The HD quality flag picks the suffix, giving either the HD or the SD variant of the same
        // pack name.
        bool isHD = Controller.Instance.QualityHD;

        string initialFileName = "INITIAL_FILES_NEW_ANDROID_" + (isHD ? "HD" : "SD");

        return initialFileName;
    }

    /// <summary>
    /// Reads the first six characters as RRGGBB pairs, and alpha is always 1. For example, "FF8000"
    /// gives r=1, g=128/255≈0.502, b=0. Short input is left-padded with zeros, so "FF" becomes
    /// "0000FF" (pure blue).
    /// </summary>
    public static Color GetColorFromHex(string hexColor) {
        // Upper-casing lets lowercase digits such as "ff" match the 'A'–'F' cases in HexToInt.
        hexColor = hexColor.ToUpper();
        while (hexColor.Length < 6) hexColor = "0" + hexColor;

        // Each channel is high nibble × 16 plus low nibble, scaled into 0..1 by dividing by 255.
        float red = (HexToInt(hexColor[1]) + HexToInt(hexColor[0]) * 16) / 255f;
        float green = (HexToInt(hexColor[3]) + HexToInt(hexColor[2]) * 16) / 255f;
        float blue = (HexToInt(hexColor[5]) + HexToInt(hexColor[4]) * 16) / 255f;

        return new Color() {
            r = red,
            g = green,
            b = blue,
            a = 1
        };
    }

    /// <summary>
    /// Any character outside 0–9 and A–F maps to -1.
    /// </summary>
    private static int HexToInt(char hexChar) {
        switch (hexChar) {
            case '0': return 0;
            case '1': return 1;
            case '2': return 2;
            case '3': return 3;
            case '4': return 4;
            case '5': return 5;
            case '6': return 6;
            case '7': return 7;
            case '8': return 8;
            case '9': return 9;
            case 'A': return 10;
            case 'B': return 11;
            case 'C': return 12;
            case 'D': return 13;
            case 'E': return 14;
            case 'F': return 15;
            default: return -1;
        }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the text and returns the digest as lowercase hexadecimal.
    /// </summary>
    public static string Md5Sum(string strToEncrypt) {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++) {
            // PadLeft keeps leading zeros, so a byte of 10 becomes "0a", not "a". With 16 digest
            // bytes, each written as two digits, the string is already 32 characters before the
            // final PadLeft.
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }

    /// <summary>
    /// With the Conditional attribute, calls to this method, including the evaluation of their
    /// arguments, are removed from builds where TDF_DEBUG is not defined.
    /// </summary>
    [System.Diagnostics.Conditional("TDF_DEBUG")]
    public static void DebugLog(string message, DebugType type = DebugType.GENERIC) {
    }

    /// <summary>
    /// Logs instead of throwing, so execution continues whether or not the condition holds.
    /// </summary>
    public static void AssertWarning(bool condition, string message) {
        if (!condition) Debug.LogWarning(message);
    }

    public static void AssertError(bool condition, string message) {
        if (!condition) Debug.LogError(message);
    }

    // =================
    // PLAYLIVE METHODS
    // =================
    
    public static void DefaultPlayliveErrorHandling(string methodName, Exception error, Action<string> errorCallback=null) {
        // The exception message is used when one is present, otherwise a fixed generic text.
        // Nothing is reported when no callback is given.
        var errorString = (error != null) && (error.Message != null) ? error.Message.ToString() : "Server generic error";

        if (errorCallback != null) {
            errorCallback(errorString);
        }
    }

    // ====================
    // LOCALIZATION METHODS
    // ====================

    public static string GetLocalizedNationality(string nationality) => LocalizationManager.Instance.GetLocalizedString(nationality.ToUpper());

    // ======================
    // FILE MANAGER UTILITIES
    // ======================

    public static string ReadAllText(string path) {
        // The using block disposes the reader, and so the file handle, as soon as ReadToEnd
        // returns or throws.
        using (StreamReader sr = new StreamReader(path)) {
            return sr.ReadToEnd();
        }
    }


    // ==========================
    // VARIABLE TYPE CONVERSIONS
    // ==========================

    public static string FloatToString(float value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Invariant culture fixes '.' as the decimal separator. "1.5" therefore parses as 1.5 even on
    /// devices whose locale writes decimals with a comma, and FloatToString writes the same form
    /// back.
    /// </summary>
    public static float StringToFloat(string value) => float.Parse(value, CultureInfo.InvariantCulture);
    public static DateTime StringToDateTime(string value) => DateTime.Parse(value, CultureInfo.InvariantCulture);
    public static string DateTimeToString(DateTime value) => value.ToString(CultureInfo.InvariantCulture);

    // ===============
    // LOCALIZED TEXTS
    // ===============

    public static string GetLocalizedDayOfWeek(int day) {
        // The numbering starts with Monday as 1 and Sunday as 7. This differs from
        // System.DayOfWeek, where Sunday is 0; 0 or any other value outside 1–7 falls to the
        // default and gives Monday.
        string localizedDay = "ID_MONDAY";

        switch (day) {
            case 1: default: localizedDay = "ID_MONDAY"; break;
            case 2: localizedDay = "ID_TUESDAY"; break;
            case 3: localizedDay = "ID_WEDNESDAY"; break;
            case 4: localizedDay = "ID_THURSDAY"; break;
            case 5: localizedDay = "ID_FRIDAY"; break;
            case 6: localizedDay = "ID_SATURDAY"; break;
            case 7: localizedDay = "ID_SUNDAY"; break;
        }

        return LocalizationManager.Instance.GetLocalizedString(localizedDay);
    }

    public static string GetLocalizedMonth(int month) {
        string localizedDay = "ID_MONDAY";

        // 1–12 maps to January–December, and any other value falls to the default and gives
        // January.
        switch (month) {
            case 1: default: localizedDay = "ID_JANUARY"; break;
            case 2: localizedDay = "ID_FEBRUARY"; break;
            case 3: localizedDay = "ID_MARCH"; break;
            case 4: localizedDay = "ID_APRIL"; break;
            case 5: localizedDay = "ID_MAY"; break;
            case 6: localizedDay = "ID_JUNE"; break;
            case 7: localizedDay = "ID_JULY"; break;
            case 8: localizedDay = "ID_AUGUST"; break;
            case 9: localizedDay = "ID_SEPTEMBER"; break;
            case 10: localizedDay = "ID_OCTOBER"; break;
            case 11: localizedDay = "ID_NOVEMBER"; break;
            case 12: localizedDay = "ID_DECEMBER"; break;
        }

        return LocalizationManager.Instance.GetLocalizedString(localizedDay);
    }

    // ======================
    // INGAME/TEAM UTILITIES
    // ======================

    public static int[] GetCyclistsIdsTable(List<CyclistData> cyclists) {
        // Takes the ids of the first five entries only. Extra entries are ignored, and a list with
        // fewer than five throws ArgumentOutOfRangeException.
        var cyclistsInTeam = new int[5];

        cyclistsInTeam[0] = cyclists[0].StaticData.CyclistId;
        cyclistsInTeam[1] = cyclists[1].StaticData.CyclistId;
        cyclistsInTeam[2] = cyclists[2].StaticData.CyclistId;
        cyclistsInTeam[3] = cyclists[3].StaticData.CyclistId;
        cyclistsInTeam[4] = cyclists[4].StaticData.CyclistId;

        return cyclistsInTeam;
    }

    /// <summary>
    /// When not optimizing, it returns just the given array as a new list, and teams is not read.
    /// In the other path, teams must be non-null, and inactive riders of every non-player team are
    /// appended after the given cyclists.
    /// </summary>
    public static List<Cyclist> GetAllCyclists(bool shouldOptimizePerformance, Cyclist[] cyclists, List<Team> teams) {
        if (!shouldOptimizePerformance) {
            return cyclists.ToList();
        }

        var allCyclists = new List<Cyclist>(cyclists);
        foreach (Team team in teams) {
            if (!team.Data.IsPlayerTeam) {
                // we need to calculate the values for inactives
                // because they keep stuff as cache
                team.CalculateValuesForInactives();
                // Reads InactiveCyclists only after CalculateValuesForInactives has run for that
                // team.
                foreach (Cyclist cyclist in team.InactiveCyclists) {
                    allCyclists.Add(cyclist);
                }
            }
        }

        return allCyclists;
    }

    /// <summary>
    /// The int fills the first four bytes in the machine's byte order and the other twelve stay
    /// zero. On a little-endian device, 1 becomes 00000001-0000-0000-0000-000000000000, so distinct
    /// ints map to distinct Guids.
    /// </summary>
    public static Guid IntToGuid(int value) {
        byte[] bytes = new byte[16];
        BitConverter.GetBytes(value).CopyTo(bytes, 0);
        return new Guid(bytes);
    }

    public static string GetRankText(int rank) {
        return rank.ToString() + GetRankSuffix(rank);
    }

    /// <summary>
    /// English ordinal suffix from the last digit, with the teens excluded. For example, 1→"st",
    /// 2→"nd", 23→"rd", 11/12/13→"th", 111→"th", 21→"st" and 104→"th".
    /// </summary>
    public static string GetRankSuffix(int rank) {
        string suffix = string.Empty;

        int ones = rank % 10;

        // The rank % 100 test catches 11, 111, 211 and so on. Their last digit is 1, but they
        // still take "th".
        if ((rank == 1 || ones == 1) && rank % 100 != 11) {
            suffix = "st";
        } else if ((rank == 2 || ones == 2) && rank % 100 != 12) {
            suffix = "nd";
        } else if ((rank == 3 || ones == 3) && rank % 100 != 13) {
            suffix = "rd";
        } else {
            suffix = "th";
        }

        return suffix;
    }

    // ===============
    // JERSEY METHODS
    // ===============

    public static Color GetJerseyColor(JerseyType type, CompetitionType competitionType) {
        // Colour per jersey and competition type. Only two competition types get special shades;
        // all others use yellow for time, a shared green for sprint, and a dark red for mountain.
        // ADDITIONAL and unknown jerseys are white.
        switch (type) {
            case JerseyType.TIME_RANKING_JERSEY:
                if (competitionType == CompetitionType.ITALY_RULES_COMPETITION) {
                    return new Color(0.94f, 0.46f, 0.6f, 1);
                } else if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION) {
                    return new Color(0.604f, 0.086f, 0.086f);
                } else {
                    return Color.yellow;
                }
            case JerseyType.SPRINT_RANKING_JERSEY:
                if (competitionType == CompetitionType.ITALY_RULES_COMPETITION) {
                    return new Color(0.78f, 0f, 0.33f, 1);
                } else {
                    return new Color(0.13f, 0.53f, 0.07f);
                }
            case JerseyType.MOUNTAIN_RANKING_JERSEY:
                if (competitionType == CompetitionType.ITALY_RULES_COMPETITION) {
                    return new Color(0f, 0.17f, 0.47f, 1);
                } else if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION) {
                    return new Color(0.102f, 0.298f, 0.655f);
                } else {
                    // This default mountain colour uses the same RGB values as the time-jersey
                    // colour of the competition type checked just above.
                    return new Color(0.604f, 0.086f, 0.086f);
                }
            case JerseyType.ADDITIONAL_RANKING_JERSEY: return Color.white;
            default: return Color.white;
        }
    }

    /// <summary>
    /// Priority order is time, then sprint, then mountain, then additional; a rider with none of
    /// these gets UNKNOWN_JERSEY.
    /// </summary>
    public static JerseyType GetWearingJersey(CyclistData cyclistData, EtapeSubType etapeSubType) {
        var isNormalEtapeType = (etapeSubType == EtapeSubType.NORMAL_MOUNTAIN);
        if (cyclistData.IsTimeRankingJerseyWearer) {
            return JerseyType.TIME_RANKING_JERSEY;
        } else if (cyclistData.IsSprintRankingJerseyWearer) {
            // A rider who wears both the sprint and the mountain jersey is shown in the mountain
            // one only on NORMAL_MOUNTAIN stages, and in sprint on every other subtype.
            return (isNormalEtapeType && cyclistData.IsMountainRankingJerseyWearer) ? JerseyType.MOUNTAIN_RANKING_JERSEY : JerseyType.SPRINT_RANKING_JERSEY;
        } else if (cyclistData.IsMountainRankingJerseyWearer) {
            return JerseyType.MOUNTAIN_RANKING_JERSEY;
        }else if (cyclistData.IsAdditionalRankingJerseyWearer) {
            return JerseyType.ADDITIONAL_RANKING_JERSEY;
        }

        return JerseyType.UNKNOWN_JERSEY;
    }

    /// <summary>
    /// Loads a sprite only when both the jersey and the competition map to a name. UNKNOWN_JERSEY,
    /// or a competition type outside the three handled here, leaves the current sprite untouched.
    /// With disableImageIfNeeded set, the image's GameObject is shown or hidden to match.
    /// </summary>
    public static void SetCorrectIngameJersey(Image jerseyImage, CompetitionType competitionType, JerseyType jerseyType, bool disableImageIfNeeded = false, bool useRankingsBundle = false) {
        string jerseyImageName = null;

        if (jerseyType == JerseyType.TIME_RANKING_JERSEY) {
            jerseyImageName = "time";
        } else if (jerseyType == JerseyType.SPRINT_RANKING_JERSEY) {
            jerseyImageName = "sprint";
        } else if (jerseyType == JerseyType.MOUNTAIN_RANKING_JERSEY) {
            jerseyImageName = "mountain";
        } else if (jerseyType == JerseyType.ADDITIONAL_RANKING_JERSEY) {
            jerseyImageName = "additional";
        }

        string bundleName = null;
        switch (competitionType) {
            // The useRankingsBundle flag picks the rankings-buttons bundle instead of the
            // ingame-jerseys bundle for the same competition.
            case CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION: bundleName = useRankingsBundle ? "rankings-buttons-tdf" : "ingame-jerseys-tdf"; break;
            case CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION: bundleName = useRankingsBundle ? "rankings-buttons-lv" : "ingame-jerseys-lv"; break;
            case CompetitionType.ITALY_RULES_COMPETITION: bundleName = useRankingsBundle ? "rankings-buttons-italy" : "ingame-jerseys-it"; break;
        }

        if (jerseyImageName != null && bundleName != null) {
            if (disableImageIfNeeded) {
                jerseyImage.gameObject.SetActive(true);
            }

            SpriteLoader.LoadSprite(jerseyImage, bundleName, jerseyImageName);
        } else {
            if (disableImageIfNeeded) {
                jerseyImage.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unlike SetCorrectIngameJersey, ADDITIONAL and any other jersey type fall to the default here
    /// and give "time".
    /// </summary>
    public static string GetJerseyImageName(JerseyType type) {
        switch (type) {
            case JerseyType.TIME_RANKING_JERSEY: default: return "time";
            case JerseyType.SPRINT_RANKING_JERSEY: return "sprint";
            case JerseyType.MOUNTAIN_RANKING_JERSEY: return "mountain";
        }
    }

    /// <summary>
    /// Same mapping shape as GetJerseyImageName, with the same default: any unlisted type gives the
    /// time-jersey name.
    /// </summary>
    public static string GetMultiJerseyImageName(JerseyType type) {
        switch (type) {
            case JerseyType.TIME_RANKING_JERSEY: default: return "yellowRanks";
            case JerseyType.SPRINT_RANKING_JERSEY: return "greenRanks";
            case JerseyType.MOUNTAIN_RANKING_JERSEY: return "polkaRanks";
        }
    }


    // ===============
    // FILE SIZE
    // ===============

    public static string FormatFileSize(long size) {
        if (size / 1024 < 1) { // bytes
            return size + " B";
        }

        if (size / 1048576 < 1) { // KB
            return size / 1024 + " KB";
        } else if (size / 1073741824 < 1) { // MB
            return size / 1048576 + " MB";
        } else { // GB
            return size / 1073741824 + " GB";
        }
    }

    /// <summary>
    /// Same thresholds as the string overload, but returns the truncated number and the unit
    /// separately so callers can lay them out themselves.
    /// </summary>
    public static long FormatFileSize(long size, out string unit) {
        if (size / 1024 < 1) { // bytes
            unit = "B";
            return size;
        }

        if (size / 1048576 < 1) { // KB
            unit = "KB";
            return size / 1024;
        } else if (size / 1073741824 < 1) { // MB
            unit = "MB";
            return size / 1048576;
        } else { // GB
            unit = "GB";
            return size / 1073741824;
        }
    }

    /// <summary>
    /// Converts reward entries into bike-part rewards. Null keys, and labels that BikeManager
    /// cannot resolve, are silently dropped, so the result can be shorter than the collection.
    /// </summary>
    public static List<BikePartItemReward> GetBikePartsFromItemCollection(ItemsCollection collection) {
        var list = new List<BikePartItemReward>();

        foreach (var item in collection) {
            if (item.Key == null)
                continue;

            var bikePartItem = BikeManager.FindBikePartItemFromLabel(item.Key);

            if (bikePartItem != null) {
                list.Add(new BikePartItemReward(bikePartItem, (int)item.Value));
            }
        }

        return list;
    }

    /// <summary>
    /// Merges positive amounts into outItemCollection. For example, an existing key with 3, merged
    /// with the same key at 2, becomes 5. Entries with zero or negative values are skipped.
    /// outItemCollection must be non-null, but a null items argument is accepted and does nothing.
    /// </summary>
    public static void AddItemsToItemCollection(ref ItemsCollection outItemCollection, ItemsCollection items) {
        if (items == null)
            return;

        foreach (var item in items) {
            if (item.Value > 0) {
                if (outItemCollection.ContainsKey(item.Key)) {
                    outItemCollection[item.Key] += item.Value;
                }
                else {
                    outItemCollection.Add(item.Key, item.Value);
                }
            }
        }
    }

    /// <summary>
    /// All sprites come from one icon bundle. Any unlisted type leaves the image's current sprite
    /// unchanged.
    /// </summary>
    public static void SetSpecialityImage(CyclistType type, Image image) {
        switch (type) {
            case CyclistType.SPRINTER:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "sprinter_icon");
                break;
            case CyclistType.BAROUDEUR:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "baroudeur_icon");
                break;
            case CyclistType.ROULEUR:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "rouler_icon");
                break;
            case CyclistType.CLIMBER:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "climber_icon");
                break;
            case CyclistType.PUNCHER:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "puncher_icon");
                break;
            case CyclistType.TIME_TRIALIST:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "timetrialist_icon");
                break;
            case CyclistType.DOMESTIQUE:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "domestique_icon");
                break;
            case CyclistType.THE_LEAD_OUT_MAN:
                SpriteLoader.LoadSprite(image, "small-icons-gfx", "leadoutman_icon");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Unlike the other branches, the fallback returns a literal, unlocalized text.
    /// </summary>
    public static string GetSpecialityName(CyclistType type) {
        switch (type) {
            case CyclistType.SPRINTER:
                return LocalizationManager.Instance.GetLocalizedString("ID_SPRINTER");
            case CyclistType.BAROUDEUR:
                return LocalizationManager.Instance.GetLocalizedString("ID_BAROUDEUR");
            case CyclistType.ROULEUR:
                return LocalizationManager.Instance.GetLocalizedString("ID_ROULEUR");
            case CyclistType.CLIMBER:
                return LocalizationManager.Instance.GetLocalizedString("ID_CLIMBER");
            case CyclistType.PUNCHER:
                return LocalizationManager.Instance.GetLocalizedString("ID_PUNCHER");
            case CyclistType.TIME_TRIALIST:
                return LocalizationManager.Instance.GetLocalizedString("ID_TIME_TRIALIST");
            case CyclistType.DOMESTIQUE:
                return LocalizationManager.Instance.GetLocalizedString("ID_DOMESTIQUE");
            case CyclistType.THE_LEAD_OUT_MAN:
                return LocalizationManager.Instance.GetLocalizedString("ID_THE_LEAD_OUT_MAN");
            default:
                return "[Error]";
        }
    }

    /// <summary>
    /// Energy cost factor. The ratio r = (skill effect + bike influence) / MAX_CYCLIST_SKILL_RATING
    /// goes through 2 − (r + 0.5), then ×1.2 + 0.4. So r=0 gives 1.6, r=0.5 gives 1.0 and r=1 gives
    /// 0.4: better riders spend less. The result is then divided by CareerDifficultyMultiplier.
    /// With no skill set, the factor starts at 1.
    /// </summary>
    public static float GetCorrectSkillSetEnergyModificator(Cyclist cyclist) {
        var skillsSet = GetCorrectSkillSetData(cyclist);
        var roadType = cyclist.GetCurrentRoadType();

        float value = 1f;

        if (skillsSet != null) {
            // Flat and mountain each use their own trained skill effect. Every road type other
            // than FLAT uses the mountain effect.
            value = roadType == MapRoadType.FLAT ? skillsSet.FlatMainEffectWithTraining : skillsSet.MountainMainEffectWithTraining;

            float cyclistBikeInfluence = (roadType == MapRoadType.FLAT) ? cyclist.BikeFlatEffectInfluenceCache : cyclist.BikeMountainEffectInfluenceCache;
            var cyclistActionType = cyclist.State.GetActionType();
            // These three all-out actions replace the road-based bike influence with the finishing
            // influence.
            if (cyclistActionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE ||
                cyclistActionType == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE ||
                cyclistActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) {
                cyclistBikeInfluence = cyclist.BikeFinishingEffectInfluenceCache;
            }

            value += cyclistBikeInfluence;
            value /= SimpleBalanceData.MAX_CYCLIST_SKILL_RATING;

            value += 0.5f;
            value = 2 - value;
            value = ((value - 0.5f) * 1.2f) + 0.4f;
        }

        return value / cyclist.CareerDifficultyMultiplier;
    }

    /// <summary>
    /// Speed factor, the mirror of the energy one. Without the inversion it reduces to r × 1.2 +
    /// 0.4, so r=0 gives 0.4, r=0.5 gives 1.0 and r=1 gives 1.6. It is then multiplied, not
    /// divided, by CareerDifficultyMultiplier. With no skill set, the factor starts at 1.
    /// </summary>
    public static float GetCorrectSkillSetSpeedModificator(Cyclist cyclist) {
        var skillsSet = GetCorrectSkillSetData(cyclist);
        var roadType = cyclist.GetCurrentRoadType();

        float value = 1f;

        if (skillsSet != null) {
            value = roadType == MapRoadType.FLAT ? skillsSet.FlatMainEffectWithTraining : skillsSet.MountainMainEffectWithTraining;

            float cyclistBikeInfluence = (roadType == MapRoadType.FLAT) ? cyclist.BikeFlatEffectInfluenceCache : cyclist.BikeMountainEffectInfluenceCache;
            var cyclistActionType = cyclist.State.GetActionType();
            if (cyclistActionType == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE ||
                cyclistActionType == CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE ||
                cyclistActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE) {
                cyclistBikeInfluence = cyclist.BikeFinishingEffectInfluenceCache;
            }

            value += cyclistBikeInfluence;
            value /= SimpleBalanceData.MAX_CYCLIST_SKILL_RATING;

            value += 0.5f;
            value = (value - 0.5f) * 1.2f + 0.4f;
        }

        return value * cyclist.CareerDifficultyMultiplier;
    }

    /// <summary>
    /// Maps the rider's current action to the skill set that governs it. Any action not listed
    /// shares the default branch with the two group-pace actions and uses the peloton skill. The
    /// result is null only if the chosen property is null, and both modificators then keep their
    /// factor of 1.
    /// </summary>
    public static CyclistSkillsSetData GetCorrectSkillSetData(Cyclist cyclist) {
        CyclistSkillsSetData data = null;
        switch(cyclist.State.GetActionType()) {
            default:
            case CyclistActionType.GROUP_MATCH_PACE:
            case CyclistActionType.GROUP_REACH_FRONT:
                data = cyclist.Data.PelotonSkillWithTraining; break;
            case CyclistActionType.GROUP_SHARE_EFFORT:
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                data = cyclist.Data.SharingEffortSkillWithTraining; break;
            case CyclistActionType.GROUP_SLIPSTREAM:
                data = cyclist.Data.SlipstreamingSkillWithTraining; break;

            case CyclistActionType.SPRINTING_CREATE_TRAIN:
            case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                data = cyclist.Data.CreateTrainSkillWithTraining; break;

            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                data = cyclist.Data.AttackWithTrainSkillWithTraining; break;

            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                data = cyclist.Data.SprintingWithTeammateSkillWithTraining; break;

            case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                data = cyclist.Data.TryToEscapeSkillWithTraining; break;

            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                data = cyclist.Data.FollowEscapeSkillWithTraining; break;

            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                data = cyclist.Data.AwaitAndTryToFinishSkillWithTraining; break;
            
        }

        return data;
    }

    /// <summary>
    /// Appends ticks followed by a random number from 1000000 to 7999999 (the upper bound of
    /// Random.Range for ints is exclusive). The leading '?' assumes the URL has no query string
    /// yet.
    /// </summary>
    public static string AddAntiCacheParameter() {
        return "?t=" + DateTime.Now.Ticks.ToString() + UnityEngine.Random.Range(1000000, 8000000).ToString();
    }

    /// <summary>
    /// Splits seconds into hours, minutes and seconds, with hours not capped at 24. For example,
    /// 3725 gives 1:02:05. TimeSpan then normalizes 90000 seconds (25 hours) into 1 day 1 hour.
    /// </summary>
    public static TimeSpan TimeSpanFromSeconds(int totalSeconds) {
        var hours = (totalSeconds / 3600);
        var minutes = (totalSeconds / 60) % 60;
        var seconds = (totalSeconds) % 60;

        return new TimeSpan(hours, minutes, seconds);
    }

    public static string GenerateIdempotencyId() {
        // Concatenates server-time ticks with the float text of the time since startup; no
        // separator is added.
        return ServerTime.Now.Ticks.ToString() + Time.realtimeSinceStartup.ToString();
    }

    public static bool IsShowingWaitingPopup() {
        return PlayliveManager.Instance.IsShowingWaitingPopup();
    }

    public static void ShowWaitingPopup(bool show = true) {
        PlayliveManager.Instance.ShowWaitingPopup(show);
    }

    public static string GetTimeLeftString(int totalSeconds) {
        return GetTimeLeftString(TimeSpanFromSeconds(totalSeconds));
    }

    public static string GetTimeLeftString(TimeSpan time) {
        // Days appear only when non-zero, and hours are not padded. For example, 1 day 2h 3m 4s
        // gives "1D 2:03:04", and 90000 seconds gives "1D 1:00:00".
        return ((time.Days > 0) ? time.Days.ToString() + "D " : string.Empty) + string.Format("{0}:{1}:{2}", time.Hours, time.Minutes.ToString("00"), time.Seconds.ToString("00"));
    }

    public static string GetTimeLeftStringHM(TimeSpan time) {
        // Uses floored TotalHours, so days fold into the hours figure. For example, 26h 5m gives
        // "26h 05m".
        return Mathf.FloorToInt((float)time.TotalHours).ToString("00") + "h " + time.Minutes.ToString("00") + "m";
    }

    public static string GetTimeLeftStringHMS(TimeSpan time) {
        return Mathf.FloorToInt((float)time.TotalHours).ToString("00") + "h " + time.Minutes.ToString("00") + "m " + time.Seconds.ToString("00") + "s";
    }

    public static string GetTimeLeftStringDHMS(TimeSpan time) {
        // Floored TotalDays gives the day count, and the remaining hours, minutes and seconds
        // follow, each padded to two digits.
        return Mathf.FloorToInt((float)time.TotalDays).ToString("00") + "d " + time.Hours.ToString("00") + "h " + time.Minutes.ToString("00") + "m " + time.Seconds.ToString("00") + "s";
    }

    /// <summary>
    /// Counts down from ServerTime.Now. With excludeDays set, whole days are dropped and not folded
    /// into the hours, so 1d 2h left shows as "02:00:00".
    /// </summary>
    public static string GetTimeLeftStringEvent(DateTime eventEndDate, bool excludeDays = false) {
        var timeSpan = eventEndDate.Subtract(ServerTime.Now);

        var days = Mathf.FloorToInt((float)timeSpan.TotalDays);
        var hours = timeSpan.Hours;
        var minutes = timeSpan.Minutes;
        var seconds = timeSpan.Seconds;

        return ((days > 0 && !excludeDays) ? days.ToString() + "d " : string.Empty) + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
    }

    public static void RestartLoadingWithoughSkippingCachedFiles() {
        // Both loaded flags are set to true before the reload, and the persisted check key is set
        // to "0" and saved. Then the in-memory global requests a static-data check, and only after
        // that is StartScene loaded.
        GameDataManager.Instance.StaticDataLoadedCorrectly = true;
        GameDataManager.Instance.DynamicDataLoadedCorrectly = true;
        PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY", "0");
        // Save writes the change to disk at once, so it survives even if the app stops during the
        // scene reload.
        PlayerPrefs.Save();

        Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;
        SceneRedirector.LoadScene("StartScene");
    }

    /// <summary>
    /// Deletes every downloaded spreadsheet file by name, logging each one, then runs the same
    /// restart as the method above. On the next load, data is no longer read from those local
    /// copies.
    /// </summary>
    public static void RestartLoadingWithClearedCachedFiles() {
        for (int i = 0; i < TdF.ResourcesManagement.DownloadedSpreadsheetData.AllSpreadsheetsNames.Count; i++) {
            Debug.LogError("deleting: " + TdF.ResourcesManagement.DownloadedSpreadsheetData.AllSpreadsheetsNames[i]);
            FileManager.Instance.DeleteFile(TdF.ResourcesManagement.DownloadedSpreadsheetData.AllSpreadsheetsNames[i]);
        }

        RestartLoadingWithoughSkippingCachedFiles();
    }


    /// <summary>
    /// Check if the hashtable exists, if the key exists and if and only if the value assigned to the key is of Hashtable type
    /// This method is used to get a Hashtable value from another Hashtable
    /// A example would be to get a hashtable with the rewards from a packAdd event. 
    /// </summary>
    /// <param name="hashtable">The initial hastable to search the value on</param>
    /// <param name="key">The key to be searched inside the hashtable</param>
    /// <returns></returns>
    public static Hashtable GetHashtableValueFromHashtableIfExists(Hashtable hashtable, string key) {
        // The is check also rejects a null value, so a key that maps to null, or to a
        // non-Hashtable value, yields null just like a missing key.
        if (hashtable != null && hashtable.ContainsKey(key) && hashtable[key] is Hashtable) {
            return (Hashtable)hashtable[key];
        }

        return null;
    }

    /// <summary>
    /// This methods return a color from green to red depending in the passed percentage
    /// Exception in porpuse (like health) is to invert the colo flag. 
    /// </summary>
    /// <param name="percentage"></param>
    /// <param name="opposite"></param>
    /// <returns></returns>
    public static Color GetColorForPercentage(float percentage, bool opposite = false) {
        var red = percentage * 2;
        var green = percentage < 0.5f ? 1.0f : 1.0f / percentage - 1;

        return new Color((opposite ? green : red), (opposite ? red : green), 0);
    }

    // =================
    // SKILLS SET UTILS
    // =================

    public static float GetCyclistSkillStaticData(CyclistData cyclistData, SkillSetSubType type) {
        switch (type) {
            case SkillSetSubType.SPRINTING: return cyclistData.StaticData.GivingAllSkill.FlatMainEffect;
            case SkillSetSubType.FLAT: return cyclistData.StaticData.StatFlatEase;
            case SkillSetSubType.CLIMBING: return cyclistData.StaticData.StatMountainEase;
            case SkillSetSubType.RIDE_SPEED: return (cyclistData.StaticData.SharingEffortSkill.FlatMainEffect + cyclistData.StaticData.SharingEffortSkill.MountainMainEffect) / 2f;
            case SkillSetSubType.MAX_SPEED: return (cyclistData.StaticData.GivingAllSkill.FlatMainEffect + cyclistData.StaticData.GivingAllSkill.MountainMainEffect +
                                                    cyclistData.StaticData.TryToEscapeSkill.FlatMainEffect + cyclistData.StaticData.TryToEscapeSkill.MountainMainEffect +
                                                    cyclistData.StaticData.SprintingWithTeammateSkill.FlatMainEffect + cyclistData.StaticData.SprintingWithTeammateSkill.MountainMainEffect) / 6f;
            default: return 0f;
        }
    }

    /// <summary>
    /// Returns localization keys, not translated text, so callers must pass the result through
    /// LocalizationManager. An unknown type gives "[error]".
    /// </summary>
    public static string GetCyclistSkillName(SkillSetSubType type) {
        switch (type) {
            case SkillSetSubType.SPRINTING: return "ID_TRAINING_PARAMETER_SPRINTING";
            case SkillSetSubType.FLAT: return "ID_TRAINING_PARAMETER_FLAT";
            case SkillSetSubType.CLIMBING: return "ID_TRAINING_PARAMETER_CLIMBING";
            case SkillSetSubType.RIDE_SPEED: return "ID_TRAINING_PARAMETER_RIDE_SPEED";
            case SkillSetSubType.MAX_SPEED: return "ID_TRAINING_PARAMETER_MAX_SPEED";
        }
        return "[error]";
    }

    // =================
    // BIKE PARTS UTILS
    // =================

    public static int GeBikeParamMax(BikeParamType paramType) {
        var mechEffect = ServiceLocator.Instance.Staff.GetCurrentStaffEffect(Selrolor.TdF.StaffType.MECHANIC, true);

        if (paramType == BikeParamType.AERODYNAMICS_EFFECT) return Mathf.CeilToInt(GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect * (1 + mechEffect));
        if (paramType == BikeParamType.FINISHING_EFFECT) return Mathf.CeilToInt(GameDataManager.Instance.BikeStaticData.MaximumFinishingEffect * (1 + mechEffect));
        if (paramType == BikeParamType.FLAT_EFFECT) return Mathf.CeilToInt(GameDataManager.Instance.BikeStaticData.MaximumFlatEffect * (1 + mechEffect));
        if (paramType == BikeParamType.MOUNTAIN_EFFECT) return Mathf.CeilToInt(GameDataManager.Instance.BikeStaticData.MaximumMountainEffect * (1 + mechEffect));

        return 0;
    }

    /// <summary>
    /// Base bike value only, without the mechanic bonus. Unhandled parameter types give 0.
    /// </summary>
    public static int GeBikeParamStaticData(BikeData bikeData, BikeParamType paramType) {
        if (paramType == BikeParamType.AERODYNAMICS_EFFECT) return bikeData.AerodynamicsEffect;
        if (paramType == BikeParamType.FINISHING_EFFECT) return bikeData.FinishingEffect;
        if (paramType == BikeParamType.FLAT_EFFECT) return bikeData.FlatEffect;
        if (paramType == BikeParamType.MOUNTAIN_EFFECT) return bikeData.MountainEffect;

        return 0;
    }

    /// <summary>
    /// Mechanic bonus only; adding this to GeBikeParamStaticData gives the same sum that
    /// GeBikeParamWithMechanic returns.
    /// </summary>
    public static float GeBikeParamMechanicOnly(BikeData bikeData, BikeParamType paramType) {
        if (paramType == BikeParamType.AERODYNAMICS_EFFECT) return bikeData.AerodynamicsEffectMechanic;
        if (paramType == BikeParamType.FINISHING_EFFECT) return bikeData.FinishingEffectMechanic;
        if (paramType == BikeParamType.FLAT_EFFECT) return bikeData.FlatEffectMechanic;
        if (paramType == BikeParamType.MOUNTAIN_EFFECT) return bikeData.MountainEffectMechanic;

        return 0;
    }

    /// <summary>
    /// Base value plus mechanic bonus for the requested parameter; unhandled types give 0.
    /// </summary>
    public static float GeBikeParamWithMechanic(BikeData bikeData, BikeParamType paramType) {
        if (paramType == BikeParamType.AERODYNAMICS_EFFECT) return bikeData.AerodynamicsEffect + bikeData.AerodynamicsEffectMechanic;
        if (paramType == BikeParamType.FINISHING_EFFECT) return bikeData.FinishingEffect + bikeData.FinishingEffectMechanic;
        if (paramType == BikeParamType.FLAT_EFFECT) return bikeData.FlatEffect + bikeData.FlatEffectMechanic;
        if (paramType == BikeParamType.MOUNTAIN_EFFECT) return bikeData.MountainEffect + bikeData.MountainEffectMechanic;

        return 0;
    }

    /// <summary>
    /// Returns a localization key for each parameter, or "[error]" for any other type.
    /// </summary>
    public static string GetBikeParamName(BikeParamType paramType) {
        if (paramType == BikeParamType.AERODYNAMICS_EFFECT) return "ID_BIKE_AERODYNAMICS";
        if (paramType == BikeParamType.FINISHING_EFFECT) return "ID_BIKE_FINISHING";
        if (paramType == BikeParamType.FLAT_EFFECT) return "ID_BKE_FLAT";
        if (paramType == BikeParamType.MOUNTAIN_EFFECT) return "ID_BIKE_MOUNTAIN";

        return "[error]";
    }

    // ==============
    // UI ANCHOR UTILS
    // ==============

    // example: minAnchors = (1,0f), maxAnchor = (1f,0), scrollBarInitialPos = (-10, 0)
    // This setup sets the RectTransform of the scrollbarvertical to be attached on the right,
    // the x value of the pivot as default is 1f so the right anchor is at the far side of the RectTransform
    // setting the offset x to -10 pushes it in a mathematically predictable way towards left
    public static void AdjustAnchorsPosition(RectTransform rt, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition) {
        if (rt != null) {
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.anchoredPosition = anchoredPosition;

        }
    }

    /// <summary>
    /// First collapses the rect to a zero-size point at the parent's bottom-left with unit scale.
    /// Then it stretches the anchors to (0,0)–(1,1) with zero offsets, so the element ends up
    /// exactly covering its parent. A null RectTransform is ignored.
    /// </summary>
    public static void ResetAnchorsPositionAndSize(this RectTransform rt) {
        if (rt != null) {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            rt.localScale = Vector3.one;
            rt.localPosition = Vector3.zero;
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.anchoredPosition = Vector2.zero;
        }
    } 
    
    /// <summary>
    /// Copies in 1 KB chunks until Read returns 0, which marks the end of the source. Neither
    /// stream is closed here.
    /// </summary>
    public static void CopyTo(Stream src, Stream dest) {
        byte[] bytes = new byte[1024];

        int cnt;

        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
            dest.Write(bytes, 0, cnt);
        }
    }

    /// <summary>
    /// Gzip-compresses the UTF-8 bytes of the text; Unzip reverses it.
    /// </summary>
    public static byte[] Zip(string str) {
        var bytes = Encoding.UTF8.GetBytes(str);

        using (var msi = new MemoryStream(bytes))
        using (var mso = new MemoryStream()) {
            // The GZipStream must be disposed before ToArray, because disposal writes the final
            // compressed block and the gzip trailer. MemoryStream.ToArray still works after the
            // stream has been closed by that disposal.
            using (var gs = new GZipStream(mso, CompressionMode.Compress)) {
                CopyTo(msi, gs);
            }

            return mso.ToArray();
        }
    }

    /// <summary>
    /// Expects gzip data such as Zip produces; input that is not valid gzip makes GZipStream throw
    /// while reading. The result is decoded as UTF-8.
    /// </summary>
    public static string Unzip(byte[] bytes) {
        using (var msi = new MemoryStream(bytes))
        using (var mso = new MemoryStream()) {
            using (var gs = new GZipStream(msi, CompressionMode.Decompress)) {
                CopyTo(gs, mso);
            }

            return Encoding.UTF8.GetString(mso.ToArray());
        }
    }

    /// <summary>
    /// Android only: queries StatFs on the data directory through JNI and returns available blocks
    /// × block size. For example, 1000 free blocks of 4096 bytes give 4,096,000.
    /// </summary>
    public static ulong GetAvailableDiskSpace() {
        AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment");
        AndroidJavaObject dir = environment.CallStatic<AndroidJavaObject>("getDataDirectory");
        string path = dir.Call<string>("getAbsolutePath");

        int sdk = new AndroidJavaClass("android.os.Build$VERSION").GetStatic<int>("SDK_INT");

        AndroidJavaObject stat = new AndroidJavaObject("android.os.StatFs", path);

        long blockCount;
        long blockSize;
        // Below API level 18, only the int-returning StatFs getters are called; from 18 on, the
        // long versions are used. Both are widened to long before multiplying.
        if (sdk < 18) {
            blockCount = stat.Call<int>("getAvailableBlocks");
            blockSize = stat.Call<int>("getBlockSize");
        }
        else {
            blockCount = stat.Call<long>("getAvailableBlocksLong");
            blockSize = stat.Call<long>("getBlockSizeLong");
        }

        long availSpace = blockCount * blockSize;

        return (ulong)availSpace;
    }
}
