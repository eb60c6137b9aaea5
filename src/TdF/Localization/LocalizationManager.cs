/*
 * Holds the translation table for the current language and serves lookups by key, returning the
 * key itself when missing. Translations come from the downloaded localization spreadsheet, or from
 * a saved file of the same name, or, before spreadsheets are downloaded, from a minimal sheet in
 * Resources. LoadLocalLanguages fills the table once from the device language, and LoadLanguages
 * can reload it once downloads are ready. ChangeLanguage rebuilds it and raises OnLanguageChanged,
 * which LocalizedBase listens to. It also answers ClansLocalizer's translation requests while
 * enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TdF.FileManagement;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using System.IO;

namespace TdF.Localization
{
    public class LocalizationManager : Singleton<LocalizationManager>
    {
        public delegate void LanguageChange();
        public event LanguageChange OnLanguageChanged;

        [SerializeField]
        private Language currentLanguage;
        public Language CurrentLanguage { get { return currentLanguage; } }
        public string CurrentLanguageAsString {  get { return currentLanguage.ToString(); } }

        [SerializeField]
        private bool languagesLoaded = false;
        [SerializeField]
        private bool localLanguagesLoaded = false;

        /// <summary>
        /// Maps an id to the text for currentLanguage; each load replaces it as a whole.
        /// </summary>
        private Dictionary<string, string> translations = new Dictionary<string, string>();
        private const string LOCALIZATION_SPREADSHEET_NAME = "tdf2016_localization";
        private const string MINIMAL_LOCALIZATION_SPREADSHEET_NAME = "tdf2016_minimal_localization";

        private void OnEnable()
        {
            // OnDisable removes the same handler, so enable and disable pairs don't stack
            // subscriptions.
            ClansLocalizer.onTranslationNeeded += Instance.GetLocalizationForClan;
        }

        private void OnDisable()
        {
            ClansLocalizer.onTranslationNeeded -= Instance.GetLocalizationForClan;
        }

        private void GetLocalizationForClan(string toTranslate, Action<string> callback)
        {
            string localizedString = GetLocalizedString(toTranslate);
            // Answers at once with the translation, or the key when none exists.
            callback.Invoke(localizedString);
        }

        public void LoadLanguages()
        {
            // Runs at most once, and only after downloaded spreadsheets are ready, replacing
            // whatever LoadLocalLanguages loaded.
            if (!languagesLoaded && DownloadedSpreadsheetData.SpreadsheetsLoaded)
            {
                currentLanguage = GetDeviceLanguage();
                LoadLanguageSpreadsheet(LoadAvailableLanguageData());
                languagesLoaded = true;

                // The downloaded sheet is dropped after use; later reloads fall back to the saved
                // file.
                DownloadedSpreadsheetData.RemoveSpreadsheet(LOCALIZATION_SPREADSHEET_NAME);
            }
        }

        public void LoadLocalLanguages()
        {
            if (!localLanguagesLoaded)
            {
                // Flag set first, so a repeat call does nothing even if loading throws.
                localLanguagesLoaded = true;
                currentLanguage = GetDeviceLanguage();
                LoadLanguageSpreadsheet(LoadAvailableLanguageData());
            }
        }

        public string GetLocalizedString(string key, bool warnIfMissing = true)
        {
            if (this.translations.ContainsKey(key))
            {
                return this.translations[key];
            }
            // Warns only when warnIfMissing is true, since the assert checks its negation.
            Helpers.AssertWarning(!warnIfMissing, "[LocalizationManager] Translations dont contains key: " + key + ", translations count: " + translations.Count);

            return key;
        }

        public void ChangeLanguage(Language newLanguage, bool force = false)
        {
            // force reloads even when the language is unchanged, and the event is raised in both
            // cases.
            if (!currentLanguage.Equals(newLanguage) || force)
            {
                translations.Clear();
                currentLanguage = newLanguage;
                LoadLanguageSpreadsheet(LoadAvailableLanguageData());

                if (OnLanguageChanged != null)
                    OnLanguageChanged();
            }
        }

        private List<object> LoadAvailableLanguageData()
        {
            if (DownloadedSpreadsheetData.SpreadsheetsLoaded)
            {
                var loadedSpreadsheet = DownloadedSpreadsheetData.LoadSpreadsheet(LOCALIZATION_SPREADSHEET_NAME);
                // When the downloaded copy is gone, for example after LoadLanguages removed it,
                // the saved file is decoded and parsed instead.
                if (loadedSpreadsheet == null && FileManager.Instance.FileExists(LOCALIZATION_SPREADSHEET_NAME))
                {
                    byte[] fileContent = FileManager.Instance.LoadFile(LOCALIZATION_SPREADSHEET_NAME);
                    string text = PlayLiveFilesDecoder.ContentToText(fileContent);
                    loadedSpreadsheet = Helpers.JSONUtility.DeserializeMany(text).ToList();
                }

                return loadedSpreadsheet;
            }
            else
            {
                // Before downloads are ready, the minimal sheet under Resources/Localization is
                // used.
                return LoadSpreadsheetFromResourcesDirectory("Localization" + Path.DirectorySeparatorChar + MINIMAL_LOCALIZATION_SPREADSHEET_NAME);
            }
        }

        private List<object> LoadSpreadsheetFromResourcesDirectory(string path)
        {
            TextAsset asset = Resources.Load(path) as TextAsset;

            string json = PlayLiveFilesDecoder.ContentToText(asset.bytes);

            var dictionaries = Helpers.JSONUtility.DeserializeMany(json).ToList();
            return dictionaries;
        }

        private Language GetDeviceLanguage()
        {
            // The enum name in capitals, e.g. SystemLanguage.French gives "FRENCH", is what
            // ParseLanguage matches.
            return ParseLanguage(Application.systemLanguage.ToString().ToUpper());
        }

        private void UpdateLanguage()
        {
            Language curLanguage = GetDeviceLanguage();
            if (curLanguage != Language.UNDEFINED)
            {
                ChangeLanguage(curLanguage, true);
            }
        }

        private void LoadLanguageSpreadsheet(List<object> localizationsSpreadsheet)
        {
            // Each row gives an id and one column per language, read by the current language's
            // enum name.
            this.translations = new Dictionary<string, string>();

            for (int i = 0; i < localizationsSpreadsheet.Count; i++)
            {
                var data = localizationsSpreadsheet[i] as Dictionary<string, object>;
                // The literal two characters backslash-n become real line breaks; a repeated id
                // makes Add throw.
                translations.Add(data["id"].ToString(), data[CurrentLanguage.ToString()].ToString().Replace(@"\n", "\n"));
            }
        }

        private Language ParseLanguage(string language)
        {
            // Unlisted device languages fall back to English, so "JAPANESE" yields ENGLISH.
            Language lang = Language.UNDEFINED;
            switch (language)
            {
                case "ENGLISH":
                    lang = Language.ENGLISH;
                    break;
                case "FRENCH":
                    lang = Language.FRENCH;
                    break;
                case "DANISH":
                    lang = Language.DANISH;
                    break;
                case "GERMAN":
                    lang = Language.GERMAN;
                    break;
                case "NORWEGIAN":
                    lang = Language.NORWEGIAN;
                    break;
                case "ITALIAN":
                    lang = Language.ITALIAN;
                    break;
                case "POLISH":
                    lang = Language.POLISH;
                    break;
                case "PORTUGUESE":
                    lang = Language.PORTUGUESE;
                    break;
                case "SPANISH":
                    lang = Language.SPANISH;
                    break;
                case "DUTCH":
                    lang = Language.DUTCH;
                    break;
                default:
                    lang = Language.ENGLISH;
                    break;
            }
            return lang;
        }
    }
}
