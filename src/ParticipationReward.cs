/*
 * A reward unlocked after a number of participations, made of an item collection plus a count of
 * bike parts. Each currency property scans the collection for "C_SOFT" or "C_HARD" and returns the
 * first match. It returns 0 when the collection is null or lacks the key.
 */
using System.Collections.Generic;
using Selrolor.Playlive.Entities;

public class ParticipationReward
{
	public global::Selrolor.Playlive.Entities.ItemsCollection reward;
	public int BikePartsToGive;

	/// <summary>
	/// The bike parts count defaults to 0. The participation count can only be set here.
	/// </summary>
	public ParticipationReward(int _participations, global::Selrolor.Playlive.Entities.ItemsCollection _reward, int _bikePartsToGive = 0)
	{
		this.participationsNeeded = _participations;
		this.reward = _reward;
		this.BikePartsToGive = _bikePartsToGive;
	}

	public int participationsNeeded { get; private set; }

	public uint SoftCurrencyReward
	{
		get
		{
			uint result = 0u;
			if (this.reward != null)
			{
				foreach (KeyValuePair<string, uint> current in this.reward)
				{
					if (current.Key == "C_SOFT")
					{
						result = current.Value;
						break;
					}
				}
			}
			return result;
		}
	}

	public uint HardCurrencyReward
	{
		get
		{
			uint result = 0u;
			if (this.reward != null)
			{
				foreach (KeyValuePair<string, uint> current in this.reward)
				{
					if (current.Key == "C_HARD")
					{
						result = current.Value;
						break;
					}
				}
			}
			return result;
		}
	}
}
