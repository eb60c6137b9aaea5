/*
 * Fans clan logo changes out to listeners: callers subscribe through AddListener, and
 * NotifyClanLogoChange invokes every handler synchronously in subscription order.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Selrolor.Social.Clans
{
	public class ClanLogoNotifier : IClanLogoNotifier 
	{
		private Action<ClanLogoInfo> onLogoChanged;
		public void AddListener(Action<ClanLogoInfo> _onClanLogoChanged)
		{
			onLogoChanged += _onClanLogoChanged;
		}

		public void RemoveListener(Action<ClanLogoInfo> _onClanLogoChanged)
		{
			onLogoChanged -= _onClanLogoChanged;
		}

		public void NotifyClanLogoChange(ClanLogoInfo _logoInfo)
		{
			// With no listeners the delegate is null, and invoking it would throw.
			if (onLogoChanged != null) 
			{
				onLogoChanged (_logoInfo);
			}
		}
	}
}
