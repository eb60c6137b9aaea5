/*
 * Answers translation lookups from an editable string array indexed by key, and adds an editor
 * menu action that logs every entry.
 */
using UnityEngine;

namespace Selrolor.Social.Clans
{
    public partial class LocalizationServiceMock : ScriptableObject, ILocalizationService
    {
        public string[] dictionary = new string[0];

        public string GetTranslationByKey(int key)
        {
            // The key is a raw array index, so negative or too-large keys throw.
            return dictionary[key];
        }

        [ContextMenu("Log Translations")]
        void LogTranslations()
        {
            string debugString = string.Empty;

            foreach (string item in dictionary)
            {
                debugString += item + "\n";
            }

            Debug.Log(debugString);
        }
    }
}
