/*
 * Loads the cross-promo configuration through the Playlive SDK and prepares its images. Init
 * optionally configures the SDK Registry, then a coroutine requests the file resource by label and
 * version and compares its version, updated stamp and checksum with the copies kept in
 * PlayerPrefs; it then either downloads the text again or reuses the cached text. The JSON array
 * is parsed into SelrolorCrossPromoStaticData entries, and a second coroutine downloads or deletes
 * each entry's image files depending on whether the entry is live now. Only then is the whole list
 * handed to readyCallback, and a failed fetch is logged without calling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using UnityEngine;
using UnityEngine.Networking;

using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    using Playlive.Protocol;
    using Playlive.Request;
    using Playlive.Logging;

    public class SelrolorCrossPromoServerHandling
    {
        // localStorage keys used to check cache against new file version

        private const string CONFIG_FILE_CHECKSUM_SAVE_KEY = "SelrolorCrossPromoConfigChecksum";
        private const string CONFIG_FILE_VERSION_SAVE_KEY = "SelrolorCrossPromoConfigVersion";
        private const string CONFIG_FILE_UPDATED_SAVE_KEY = "SelrolorCrossPromoConfigUpdated";
        /// <summary>
        /// The raw JSON text is cached as well, so an unchanged file is parsed from PlayerPrefs
        /// without a second download.
        /// </summary>
        private const string CONFIG_FILE_CONTENT_SAVE_KEY = "SelrolorCrossPromoConfigContent";

        // json keys

        private const string JSON_KEY_ID = "id";
        /// <summary>
        /// Keys read with a plain indexer are required in every entry, and a missing one throws
        /// KeyNotFoundException. Only bubble_image, text_color and text_anchors are checked with
        /// ContainsKey and may be left out.
        /// </summary>
        private const string JSON_KEY_ACTIVE = "active";
        private const string JSON_KEY_DATE_START = "date_start";
        private const string JSON_KEY_DATE_END = "date_end";
        private const string JSON_KEY_SAFETY_BLOCKAGE = "safety_blockage";
        private const string JSON_KEY_ON_LAUNCH = "on_launch";
        private const string JSON_KEY_ON_LAUNCH_COUNT = "on_launch_count_total";
        private const string JSON_KEY_AFTER_GAMEPLAY = "after_gameplay";
        private const string JSON_KEY_AFTER_GAMEPLAY_HOW_OFTEN = "after_gameplay_how_often";
        private const string JSON_KEY_AFTER_GAMEPLAY_COUNT_PER_SESSION = "after_gameplay_count_per_session";
        private const string JSON_KEY_AFTER_GAMEPLAY_COUNT_TOTAL = "after_gameplay_count_total";
        private const string JSON_KEY_IOS_ID = "ios_store_id";
        private const string JSON_KEY_ANDROID_ID = "android_bundle_id";
        private const string JSON_KEY_BUBBLE_IMAGE_LINK = "bubble_image";
        private const string JSON_KEY_IMAGE_LINK = "image";
        private const string JSON_KEY_TEXT_COLOR = "text_color";
        private const string JSON_KEY_TEXT_ANCHORS = "text_anchors";

        // config

        private bool usePlayliveInitFromPlugin;
        /// <summary>
        /// Server address and app id are used only when usePlayliveInitFromPlugin is set, while the
        /// label and version always select the file resource.
        /// </summary>
        private string playliveServerAddress;
        private string playliveAppId;
        private string playliveFileLabelWithCrossPromoConfig;
        private int playliveFileVersion;
        /// <summary>
        /// Gates the diagnostic Debug.Log lines, and with the plugin setup a false value also mutes
        /// the SDK's "session" and "http" channels; LogError calls are not affected.
        /// </summary>
        private bool loggingEnabled;

        // callbacks

        private Action<List<SelrolorCrossPromoStaticData>> readyCallback;

        /// <summary>
        /// Only stores the settings; nothing is requested until Init.
        /// </summary>
        public SelrolorCrossPromoServerHandling(bool _usePlayliveInitFromPlugin, string _playliveServerAddress, string _playliveAppId, string _playliveFileLabelWithCrossPromoConfig, int _playliveFileVersion, bool _loggingEnabled, Action<List<SelrolorCrossPromoStaticData>> _readyCallback)
        {
            usePlayliveInitFromPlugin = _usePlayliveInitFromPlugin;
            playliveServerAddress = _playliveServerAddress;
            playliveAppId = _playliveAppId;
            playliveFileLabelWithCrossPromoConfig = _playliveFileLabelWithCrossPromoConfig;
            playliveFileVersion = _playliveFileVersion;
            loggingEnabled = _loggingEnabled;
            readyCallback = _readyCallback;
        }

        /// <summary>
        /// SDK setup has to come before the coroutine, which reads Registry factories. With
        /// usePlayliveInitFromPlugin false the Registry must be configured elsewhere, and a null
        /// FileResourceRequestFactory only leads to a logged error.
        /// </summary>
        public void Init()
        {
            if (usePlayliveInitFromPlugin)
            {
                SetupPlayliveSDK();
            }
            Coroutiner.StartCoroutine(GetDataFromPlaylive());
        }

        /// <summary>
        /// Wires the Playlive Registry with the request handler factories, the JSON serializer and
        /// a logger over Unity's logger, then calls Configure.
        /// </summary>
        private void SetupPlayliveSDK()
        {
            // use plugin-compatible http request implementations
            Registry.PlatformURL = new Uri(playliveServerAddress);
            Registry.ApplicationId = playliveAppId;
            Registry.PlayliveRequestHandlerFactory = new BestHttpRequestHandlerFactory();
            Registry.ExternalRequestHandlerFactory = new UnityWebRequestHandlerFactory();
            
            Registry.ProtocolSerializer = new JSONProtocolSerializer();
            Registry.Log = new MultiChannelLogger(Debug.unityLogger);
            Registry.MinTimeSecondsBetweenAsyncPools = 0.3f;
            Registry.MaxTimeSecondsBetweenAsyncPools = 0.5f;
            Registry.MinTimeSecondsBetweenRetries = 4;
            Registry.MaxTimeSecondsBetweenRetries = 5;
            Registry.MaxAsyncPoolRequests = 100;

            // Passes the app's temporary cache directory with a trailing directory separator
            // appended.
            Registry.Configure("test", Application.temporaryCachePath + Path.DirectorySeparatorChar);

            // remove colatteral logging
            if (!loggingEnabled)
            {
                // workaround since we do not controll each brick's logging channel
                Registry.Log.MuteChannel("session");
                Registry.Log.MuteChannel("http");
            }
        }

        /// <summary>
        /// Runs two requests in sequence. The resource lookup returns a FileHandler with version,
        /// checksum, updated stamp and download path, and the text is fetched from that path only
        /// when the cache can't be reused.
        /// </summary>
        private IEnumerator GetDataFromPlaylive()
        {
            if (Registry.FileResourceRequestFactory != null)
            {
                // download the resource itself
                IRequest<FileHandler> request = Registry.FileResourceRequestFactory.PrepareGetResourceByLabelRequest(playliveFileLabelWithCrossPromoConfig, (uint)playliveFileVersion);
                yield return request.Send();

                // Every failure branch below only logs, so no data from this run reaches
                // readyCallback.
                if (request.IsFinished && request.IsSuccessful)
                {
                    FileHandler fileHandler = request.Result;
                    if (fileHandler != null)
                    {
                        string cachedFileContent = GetConfigFileContentSavedInCache();

                        // Cached text of length 0 or 1 counts as missing, so an empty cache forces
                        // a download even when the metadata matches.
                        if (ConfigFileNeedsRedownload(fileHandler) || cachedFileContent == null || cachedFileContent.Length <= 1)
                        {
                            // download the file itself
                            IRequest<string> requestForFileContent = Registry.ExternalDownloadRequestFactory.PrepareDownloadTextRequest(fileHandler.Path);
                            yield return requestForFileContent.Send();

                            if (requestForFileContent.IsFinished && requestForFileContent.IsSuccessful)
                            {
                                string fileContent = requestForFileContent.Result;

                                // The first three writes skip PlayerPrefs.Save and the last one
                                // saves, so all four values are flushed together. The cache is
                                // written before parsing, so later runs reuse this text for as
                                // long as the server metadata stays the same.
                                SetConfigFileVersionSavedInCache((int)fileHandler.Version, false);
                                SetConfigFileChecksumSavedInCache(fileHandler.Checksum, false);
                                // A missing Updated value is stored as the text "null". It is
                                // never compared, because ConfigFileNeedsRedownload returns true
                                // whenever Updated is null.
                                SetConfigFileUpdatedSavedInCache(fileHandler.Updated.HasValue ? fileHandler.Updated.ToString() : "null", false);
                                SetConfigFileContentSavedInCache(fileContent, true);

                                LoadCrossPromoConfigFromFileContent(fileContent);
                            }
                            else
                            {
                                Debug.LogError("SelrolorCrossPromoServerHandling::GetDataFromPlaylive - error when fetching file content");
                            }
                        }
                        else
                        {
                            // Metadata matched and the cache holds text, so no second request is
                            // made.
                            LoadCrossPromoConfigFromFileContent(cachedFileContent);
                        }
                    }
                    else
                    {
                        Debug.LogError("SelrolorCrossPromoServerHandling::GetDataFromPlaylive - error file result is null");
                    }
                }
                else
                {
                    Debug.LogError("SelrolorCrossPromoServerHandling::GetDataFromPlaylive - error when fetching file resource, make sure that server address, application id and file name are correct");
                }
            }
            else
            {
                Debug.LogError("SelrolorCrossPromoServerHandling::GetDataFromPlaylive - registry is null - check if PlayliveSDK is initialized properly");
            }
        }

        /// <summary>
        /// Returns false only when all of these hold: a cached version exists (the -1 default
        /// fails), it equals the server version, the server's Updated is set and its string equals
        /// the cached one, and the server checksum is non-null and equal to the cached checksum.
        /// E.g. cached version 3 against server version 4 returns true at the first check.
        /// </summary>
        private bool ConfigFileNeedsRedownload(FileHandler fileHandler)
        {
            if (fileHandler != null)
            {
                int versionSaved = GetConfigFileVersionSavedInCache();
                if (loggingEnabled)
                {
                    Debug.Log("SelrolorCrossPromoServerHandling::ConfigFileNeedsRedownload - version - file handler: " + fileHandler.Version.ToString() + " - cache: " + versionSaved.ToString());
                }
                if (versionSaved >= 0 && versionSaved == (int)fileHandler.Version)
                {
                    // With no Updated stamp from the server, the file is always downloaded again.
                    if (fileHandler.Updated != null)
                    {
                        string updatedSaved = GetConfigFileUpdatedSavedInCache();
                        if (loggingEnabled)
                        {
                            Debug.Log("SelrolorCrossPromoServerHandling::ConfigFileNeedsRedownload - updated - file handler: " + fileHandler.Updated.ToString() + " - cache: " + updatedSaved);
                        }
                        if (fileHandler.Updated.ToString().Equals(updatedSaved) && fileHandler.Checksum != null && fileHandler.Checksum.Equals(GetConfigFileChecksumSavedInCache()))
                        {
                            if (loggingEnabled)
                            {
                                Debug.Log("SelrolorCrossPromoServerHandling::ConfigFileNeedsRedownload - file dosnt need update");
                            }
                            return false;
                        }
                    }
                }
            }
            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoServerHandling::ConfigFileNeedsRedownload - file need update");
            }
            return true;
        }

        /// <summary>
        /// Builds one static data entry per dictionary in the top-level JSON array and skips
        /// non-dictionary items with a logged error. It then starts the image coroutine if at least
        /// one entry was built.
        /// </summary>
        private void LoadCrossPromoConfigFromFileContent(string content)
        {
            List<SelrolorCrossPromoStaticData> dataList = new List<SelrolorCrossPromoStaticData>();

            // Parse runs before the try block, so an exception thrown while parsing is not caught
            // here.
            object jsonRoot = fastJSONModPlaylive.JSON.Parse(content);
            try
            {
                if (jsonRoot != null && jsonRoot is List<object>)
                {
                    List<object> firstLevelList = (jsonRoot as List<object>);
                    for (int i = 0; i < firstLevelList.Count; i++)
                    {
                        object jsonItem = firstLevelList[i];
                        if (jsonItem != null && jsonItem is Dictionary<string, object>)
                        {
                            Dictionary<string, object> customTabDictionary = (jsonItem as Dictionary<string, object>);

                            SelrolorCrossPromoStaticData staticData = new SelrolorCrossPromoStaticData();
                            // Numeric fields go through ToString and int.Parse, so both 1 and "1"
                            // are accepted. A flag is true only when its value is exactly 1, so 0
                            // or 2 give false.
                            staticData.Id = int.Parse(customTabDictionary[JSON_KEY_ID].ToString());
                            staticData.IsActive = int.Parse(customTabDictionary[JSON_KEY_ACTIVE].ToString()) == 1;
                            // Dates are parsed with the invariant culture, independent of the
                            // device locale.
                            staticData.StartDate = DateTime.Parse(customTabDictionary[JSON_KEY_DATE_START].ToString(), CultureInfo.InvariantCulture);
                            staticData.EndDate = DateTime.Parse(customTabDictionary[JSON_KEY_DATE_END].ToString(), CultureInfo.InvariantCulture);
                            staticData.SafetyBlockageEnabled = int.Parse(customTabDictionary[JSON_KEY_SAFETY_BLOCKAGE].ToString()) == 1;
                            staticData.ShouldPopupAppearOnLaunch = int.Parse(customTabDictionary[JSON_KEY_ON_LAUNCH].ToString()) == 1;
                            staticData.OnLaunchCount = int.Parse(customTabDictionary[JSON_KEY_ON_LAUNCH_COUNT].ToString());
                            staticData.ShouldPopupAppearAfterGameplay = int.Parse(customTabDictionary[JSON_KEY_AFTER_GAMEPLAY].ToString()) == 1;
                            staticData.AfterGameplayHowOften = int.Parse(customTabDictionary[JSON_KEY_AFTER_GAMEPLAY_HOW_OFTEN].ToString());
                            staticData.AfterGameplayCountPerSession = int.Parse(customTabDictionary[JSON_KEY_AFTER_GAMEPLAY_COUNT_PER_SESSION].ToString());
                            staticData.AfterGameplayCountTotal = int.Parse(customTabDictionary[JSON_KEY_AFTER_GAMEPLAY_COUNT_TOTAL].ToString());
                            staticData.iOSStoreId = customTabDictionary[JSON_KEY_IOS_ID].ToString();
                            staticData.AndroidStoreId = customTabDictionary[JSON_KEY_ANDROID_ID].ToString();
                            staticData.BubbleImageLink = customTabDictionary.ContainsKey(JSON_KEY_BUBBLE_IMAGE_LINK) ? customTabDictionary[JSON_KEY_BUBBLE_IMAGE_LINK].ToString() : null;
                            staticData.ImageLink = customTabDictionary[JSON_KEY_IMAGE_LINK].ToString();
                            // When these optional keys are missing, the text falls back to white
                            // and the anchors to (0.1, 0.1, 0.9, 0.9), the same defaults
                            // InputParsing returns for short strings.
                            staticData.TextColor = customTabDictionary.ContainsKey(JSON_KEY_TEXT_COLOR) ? InputParsing.StringToColor(customTabDictionary[JSON_KEY_TEXT_COLOR].ToString()) : Color.white;
                            staticData.TextAnchors = customTabDictionary.ContainsKey(JSON_KEY_TEXT_ANCHORS) ? InputParsing.StringToAnchors(customTabDictionary[JSON_KEY_TEXT_ANCHORS].ToString()) : new Vector4(0.1f, 0.1f, 0.9f, 0.9f);

                            staticData.LocalizedTexts = new Dictionary<string, string>();
                            // Localized texts are looked up under the names of SystemLanguage
                            // values, such as a key "English" or "German" in the entry. Languages
                            // without a key are simply absent from the dictionary.
                            foreach (SystemLanguage langVal in Enum.GetValues(typeof(SystemLanguage)))
                            {
                                string langStr = langVal.ToString();

                                if (customTabDictionary.ContainsKey(langStr))
                                {
                                    string localizedText = customTabDictionary[langStr].ToString();
                                    staticData.LocalizedTexts.Add(langStr, localizedText);
                                }
                            }

                            dataList.Add(staticData);
                        }
                        else
                        {
                            Debug.LogError("SelrolorCrossPromoServerHandling::LoadCrossPromoConfigFromFileContent - some lines in received json config are incorrect");
                        }
                    }
                }
                else
                {
                    Debug.LogError("SelrolorCrossPromoServerHandling::LoadCrossPromoConfigFromFileContent - received json config is incorrect");
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop, so entries after the failing one are dropped while
                // those already added are still used.
                Debug.LogError("SelrolorCrossPromoServerHandling::LoadCrossPromoConfigFromFileContent - exception when loading json file: " + (e == null ? "NULL" : e.ToString()));
            }

            // An empty list, whether from bad JSON or an empty array, stops here and readyCallback
            // is never called.
            if (dataList != null && dataList.Count > 0)
            {
                Coroutiner.StartCoroutine(DownloadImages(dataList));
            }
        }

        /// <summary>
        /// Processes the entries one after another and finishes each image before the next request
        /// starts. Only after the loop is the full list, inactive entries included, passed to
        /// readyCallback.
        /// </summary>
        private IEnumerator DownloadImages(List<SelrolorCrossPromoStaticData> dataList)
        {
            for (int i = 0; i < dataList.Count; i++)
            {
                // An entry is live when its flag is set and the current local time lies strictly
                // between its start and end. Live entries get their images downloaded; the others
                // have them deleted from disk.
                bool active = dataList[i].IsActive && dataList[i].StartDate < DateTime.Now && dataList[i].EndDate > DateTime.Now;
                yield return HandleSingleImageDownload(dataList[i].ImageLink, dataList[i].GetImageFilePath(), active);
                // The bubble image is optional and is handled only when its link was present in
                // the JSON.
                if (dataList[i].BubbleImageLink != null)
                {
                    yield return HandleSingleImageDownload(dataList[i].BubbleImageLink, dataList[i].GetBubbleImageFilePath(), active);
                }
            }

            if (readyCallback != null)
            {
                readyCallback(dataList);
            }
            else
            {
                Debug.LogError("SelrolorCrossPromoServerHandling::DownloadImages - callback for data is null!");
            }

            yield return null;
        }

        /// <summary>
        /// When valid, an existing file at path is kept without checking link, so only missing
        /// files are downloaded. When not valid, the file is deleted if present, and a failed
        /// download logs an error and writes nothing.
        /// </summary>
        private IEnumerator HandleSingleImageDownload(string link, string path, bool valid)
        {
            if (valid)
            {
                if (!File.Exists(path))
                {
                    if (loggingEnabled)
                    {
                        Debug.Log("SelrolorCrossPromoServerHandling::HandleSingleImageDownload - downloading file to: " + path);
                    }
                    UnityWebRequest www = UnityWebRequestTexture.GetTexture(link);

                    yield return www.SendWebRequest();
                    if (www.error != null)
                    {
                        Debug.LogError("SelrolorCrossPromoServerHandling::HandleSingleImageDownload - error when downloading file: " + link + " - " + www.error);
                    }
                    else
                    {
                        // Writes the raw response bytes rather than a re-encoded texture, so the
                        // file holds exactly what the server sent.
                        byte[] bytes = ((DownloadHandlerTexture)www.downloadHandler).data;
                        File.WriteAllBytes(path, bytes);
                    }
                }
            }
            else
            {
                if (File.Exists(path))
                {
                    if (loggingEnabled)
                    {
                        Debug.Log("SelrolorCrossPromoServerHandling::HandleSingleImageDownload - removing file: " + path);
                    }
                    File.Delete(path);
                }
            }
        }

        // localStorage	

        private void SetConfigFileChecksumSavedInCache(string checksum, bool save)
        {
            // The save flag lets callers batch several writes and call PlayerPrefs.Save once.
            PlayerPrefs.SetString(CONFIG_FILE_CHECKSUM_SAVE_KEY, checksum);
            if (save)
            {
                PlayerPrefs.Save();
            }
        }

        private void SetConfigFileVersionSavedInCache(int version, bool save)
        {
            PlayerPrefs.SetInt(CONFIG_FILE_VERSION_SAVE_KEY, version);
            if (save)
            {
                PlayerPrefs.Save();
            }
        }

        private void SetConfigFileUpdatedSavedInCache(string updated, bool save)
        {
            PlayerPrefs.SetString(CONFIG_FILE_UPDATED_SAVE_KEY, updated);
            if (save)
            {
                PlayerPrefs.Save();
            }
        }

        private void SetConfigFileContentSavedInCache(string content, bool save)
        {
            PlayerPrefs.SetString(CONFIG_FILE_CONTENT_SAVE_KEY, content);
            if (save)
            {
                PlayerPrefs.Save();
            }
        }

        private string GetConfigFileChecksumSavedInCache()
        {
            // A missing key yields null, which fails the checksum comparison and forces a
            // download.
            return PlayerPrefs.GetString(CONFIG_FILE_CHECKSUM_SAVE_KEY, null);
        }

        private int GetConfigFileVersionSavedInCache()
        {
            // The -1 default marks that nothing is cached, since ConfigFileNeedsRedownload
            // requires a value of 0 or more.
            return PlayerPrefs.GetInt(CONFIG_FILE_VERSION_SAVE_KEY, -1);
        }

        private string GetConfigFileUpdatedSavedInCache()
        {
            return PlayerPrefs.GetString(CONFIG_FILE_UPDATED_SAVE_KEY, null);
        }

        private string GetConfigFileContentSavedInCache()
        {
            // Returns null when nothing is cached, which GetDataFromPlaylive treats as a reason to
            // download.
            return PlayerPrefs.GetString(CONFIG_FILE_CONTENT_SAVE_KEY, null);
        }
    }
}
