// Stand-in for the AdinCube ad SDK: no network and no ads. No ad is ever ready unless a test's own
// call (MakeReady) makes one ready; showing a ready ad uses it up and, for a rewarded one, grants
// the reward at once.
using System;

public static class AdinCube
{
	public static string AndroidAppKey { get; private set; }
	public static string IOSAppKey { get; private set; }

	public static void SetAndroidAppKey(string key)
	{
		AndroidAppKey = key;
	}

	public static void SetIOSAppKey(string key)
	{
		IOSAppKey = key;
	}

	public static class Rewarded
	{
		private static bool ready;

		public static bool IsReady()
		{
			return ready;
		}

		/// <summary>
		/// The ad is watched to the end: the reward callback runs and the ad is used up. Does
		/// nothing when no ad is ready.
		/// </summary>
		public static void Show(Action onReward)
		{
			if (!ready)
			{
				return;
			}
			ready = false;
			if (onReward != null)
			{
				onReward();
			}
		}

		public static void MakeReady()
		{
			ready = true;
		}
	}

	public static class Interstitial
	{
		private static bool ready;

		public static bool IsReady()
		{
			return ready;
		}

		/// <summary>
		/// Returns whether an ad was shown; showing uses the ad up.
		/// </summary>
		public static bool Show()
		{
			if (!ready)
			{
				return false;
			}
			ready = false;
			return true;
		}

		public static void MakeReady()
		{
			ready = true;
		}
	}
}
