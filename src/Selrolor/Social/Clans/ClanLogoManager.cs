/*
 * Lazily creates one shared ClanLogoNotifier on first access, so every caller registers with and
 * notifies the same instance.
 */
using UnityEngine;

namespace Selrolor.Social.Clans 
{
	public static class ClanLogoManager 
	{
		private static ClanLogoNotifier _notifier = null;
		public static ClanLogoNotifier Notifier 
		{
			get 
			{
				if (_notifier == null) 
				{
					_notifier = new ClanLogoNotifier ();
				}
				return _notifier;
			}
		}
	}
}
