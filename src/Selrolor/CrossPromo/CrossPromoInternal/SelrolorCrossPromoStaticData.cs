using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    /// <summary>
    /// Campaign definition as delivered from outside; never written back by this code. Id keys the
    /// saved state and the cached image files, so it must stay stable for a campaign.
    /// </summary>
    public class SelrolorCrossPromoStaticData
    {
        public int Id; // number, unique for each entry, mandatory

        public bool IsActive; // 0 or 1, mandatory
        public System.DateTime StartDate; // date, mandatory
        public System.DateTime EndDate; // date, mandatory

        public bool SafetyBlockageEnabled; // 0 or 1, mak'ing available to not display a popup after launch directly

        public bool ShouldPopupAppearOnLaunch; // 0 or 1
        public int OnLaunchCount; // number, should be 0 when ShouldPopupAppearOnLaunch is 0

        public bool ShouldPopupAppearAfterGameplay; // 0 or 1
        public int AfterGameplayHowOften; // number, how many gameplays should be before a new popup can appear
        public int AfterGameplayCountPerSession; // number, how many times a popup can appear in one session
        public int AfterGameplayCountTotal; // number, how many times a popup can appear in total (in all sessions)

        public string iOSStoreId; // not used
        public string AndroidStoreId; // mandatory

        public string BubbleImageLink; // can be null, if no bubble then this can be left null
        public string ImageLink; // mandatory

        public Color TextColor; // color to use for all popup texts, expressed in #RRGGBBAA e.g. #FFAABBFF
        public Vector4 TextAnchors; // Alignment option (center left/ center right/ middle left/ middle right/ lower left / lower right/ lower center/ upper left/ upper right /upper center/ middle center)

        public Dictionary<string, string> LocalizedTexts; // List of localized texts

        /// <summary>
        /// Kept in the temporary cache, so the OS may delete it at any time and callers must cope
        /// with a missing file.
        /// </summary>
        public string GetImageFilePath()
        {
            return Path.Combine(Application.temporaryCachePath, "SelrolorCrossPromoImage_" + Id.ToString() + ".png");
        }

        public string GetBubbleImageFilePath()
        {
            return Path.Combine(Application.temporaryCachePath, "SelrolorCrossPromoBubbleImage_" + Id.ToString() + ".png");
        }

        /// <summary>
        /// Lookup order is the requested language, then English, then any one entry. Keys are
        /// SystemLanguage names such as "English". Returns an empty string when the dictionary is
        /// null or empty.
        /// </summary>
        public string GetPromoLocalizedText(SystemLanguage selectedLanguage)
        {
            string language = selectedLanguage.ToString();
            if (LocalizedTexts != null)
            {
                if (LocalizedTexts.ContainsKey(language))
                {
                    return LocalizedTexts[language];
                }

                if (LocalizedTexts.ContainsKey(SystemLanguage.English.ToString()))
                {
                    return LocalizedTexts[SystemLanguage.English.ToString()];
                }

                if (LocalizedTexts.Count > 0)
                {
                    // The loop exists only to take the first entry; dictionary order is not
                    // guaranteed, so which text wins here is not fixed.
                    foreach (var text in LocalizedTexts)
                    {
                        return text.Value;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds an Android market link only; iOSStoreId is not read here.
        /// </summary>
        public void OpenStore()
        {
            string link = "market://details?id=" + AndroidStoreId;
            
            Application.OpenURL(link);
        }
    }
}
