using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;

/// <summary>
/// The game's settings, items and IAP packages fetched from the server in one pass at start, so
/// later lookups read them here instead of asking the server again. A list stays null while it
/// has not been fetched.
/// </summary>
public class ResourcesInitializer
{
	public List<Setting> Settings { get; private set; }
	public List<Item> Items { get; private set; }
	public List<IAPPackage> IAPPackages { get; private set; }

	/// <summary>
	/// Set when a fetch failed; the lists fetched before it are kept.
	/// </summary>
	public Exception Error { get; private set; }

	/// <summary>
	/// Fetches all settings and items (an empty label matches every one) and all IAP packages.
	/// Stops at the first failure.
	/// </summary>
	public IEnumerator Load()
	{
		Error = null;
		Action<Exception> onFail = (ex) => Error = ex;

		yield return new PlayliveTrainingRequests().GetSettingsCoroutine(string.Empty, (settings) => Settings = new List<Setting>(settings), onFail);
		if (Error != null)
		{
			yield break;
		}
		yield return new PlayliveTrainingRequests().LoadStaticDataCoroutine(string.Empty, (items) => Items = new List<Item>(items), onFail);
		if (Error != null)
		{
			yield break;
		}
		yield return new PlayliveIAPRequests().GetIAPPackagesCoroutine((packages) => IAPPackages = new List<IAPPackage>(packages), onFail);
	}
}
