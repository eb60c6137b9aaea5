/*
 * Routes clan debug messages by topic. Each case only breaks, so Log and LogMethod produce no
 * output for any topic.
 */
using UnityEngine;

namespace Selrolor.Social.Clans
{
	public static class DebugClans
	{
		public static void Log(DebugTopic topic, string message)
		{
			switch (topic)
			{
				case DebugTopic.PHOTON:
				case DebugTopic.CLAN_CHAT:
					break;
				case DebugTopic.CACHING:
					break;
				case DebugTopic.DELAYS:
					break;
			}
		}

		public static void LogMethod(DebugTopic topic)
		{
			Log(topic, string.Empty);
		}
	}
}
