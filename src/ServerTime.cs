using System;
using System.Diagnostics;

/// <summary>
/// The game's clock. Update takes the server's time when the clock is not in sync (at start and
/// after InvalidateServerTime, which a pause or resume calls); from then on the time runs on from
/// that point with the real time passed. The backend runs in this process, on this machine's
/// clock, so that is the time taken. Before the first Update the device clock is used.
/// </summary>
public static class ServerTime
{
	private static DateTime syncedUtc;
	private static readonly Stopwatch sinceSync = new Stopwatch();

	public static bool IsUpdated { get; private set; }

	public static DateTime UtcNow
	{
		get { return IsUpdated ? syncedUtc + sinceSync.Elapsed : DateTime.UtcNow; }
	}

	public static DateTime Now
	{
		get { return UtcNow.ToLocalTime(); }
	}

	/// <summary>
	/// Called every frame; does nothing while the clock is in sync.
	/// </summary>
	public static void Update()
	{
		if (!IsUpdated)
		{
			syncedUtc = DateTime.UtcNow;
			sinceSync.Restart();
			IsUpdated = true;
		}
	}

	public static void InvalidateServerTime()
	{
		IsUpdated = false;
	}
}
