/*
 * Turns clan localization keys into translated text by passing a key to the static
 * onTranslationNeeded handler, whose callback stores the result in translatedKey. Both lookups
 * return that field as it stands after the handler returns, so a translation only comes back if
 * the handler replies during the call.
 */
using System;
using Selrolor.Social;
using Selrolor.Social.Clans;
using UnityEngine;

public class ClansLocalizer : ILocalizationService
{
    public static System.Action<string, System.Action<string>> onTranslationNeeded;
    
    string translatedKey = string.Empty;
	public string GetTranslationByKey(int key)
	{
		// An integer with a LocKey name becomes that name with "ID_" in front; an integer with no
		// LocKey name becomes its digits, for example "ID_42".
		string localKeyToUse = ((LocKey)key).ToString();
        localKeyToUse = "ID_" + localKeyToUse;
		
        if(onTranslationNeeded != null)  onTranslationNeeded(localKeyToUse, OnTranslationReceived);
		return translatedKey;
	}

    public string GetTranslationByID(string id)
    {
        if(onTranslationNeeded != null)  onTranslationNeeded(id, OnTranslationReceived);
        return translatedKey;
    }

    void OnTranslationReceived(string received)
    {
        translatedKey = received;
    }
}
