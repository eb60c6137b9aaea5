/*
 * Holds a jersey's ids, cost, league and colours. Its display name is resolved lazily, and a
 * static helper maps a player's name to a jersey id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JerseyStaticData
{
	public int JerseyDataId;
	public int JerseyPatternId;
	public int Cost;
	private string _name;
	private string _nameLocalized;
	public LeagueCategory League;
	public List<Color> JerseyColors = new List<Color>();

	/// <summary>
	/// Resolved on first read and cached; setting the name clears the cache. Only names containing
	/// "JERSEY_NOTEAM" go through localization, and other names are returned unchanged. A null raw
	/// name throws on read.
	/// </summary>
	public string Name
	{
		get
		{
			if (this._nameLocalized != null)
			{
				return this._nameLocalized;
			}
			this._nameLocalized = ((!this._name.Contains("JERSEY_NOTEAM")) ? this._name : Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(this._name, false));
			return this._nameLocalized;
		}
		set
		{
			this._name = value;
			this._nameLocalized = null;
		}
	}

	/// <summary>
	/// Maps the first character's offset from '@' into 1..28. 'A' (offset 1) gives 2. '!' (offset
	/// −31) gives −3, then 25 after adding 28, then 26. The double modulo keeps negative offsets in
	/// range. A null or empty name gives 23.
	/// </summary>
	public static int GetJerseyIdForMultiplayerPlayerWithName(string name)
	{
		int jerseyCount = 28;
		int result;
		if (name != null && name.Length > 0)
		{
			result = ((name[0] - '@') % jerseyCount + jerseyCount) % jerseyCount + 1;
		}
		else
		{
			result = 23;
		}
		return result;
	}
}
