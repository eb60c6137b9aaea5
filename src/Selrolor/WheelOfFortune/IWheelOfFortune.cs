/*
 * Wheel-of-fortune contract split into pluggable parts: a date source for spin timing, a keeper
 * for a pending reward, spin event hooks, and a spin token handler. Init receives the reward
 * configurations and those parts. The wheel itself exposes spinning, reward and configuration
 * access, and rotation progress.
 */
using System.Collections.Generic;

namespace Selrolor.WheelOfFortune
{
	public interface IDateProvider {
		/// <summary>
		/// All dates here are UTC; storing the last spin time completes through onFinished.
		/// </summary>
		void SetDateOfLastSpinUTC(System.DateTime currentTime, System.Action onFinished);
		System.DateTime GetDateOfLastSpinUTC();
		System.DateTime GetCurrentDateUTC();
	}

	public interface IRewardKeeper {
		/// <summary>
		/// Stores a reward together with its configuration, so both getters below can return them
		/// later.
		/// </summary>
		void SavePendingReward(WoFReward reward, WoFConfiguration configuration, System.Action onSaveSuccess, System.Action onSaveFailure);
		void ClearPendingReward(System.Action onSaveSuccess, System.Action onSaveFailure);
		WoFReward GetPendingReward();
		WoFConfiguration GetPendingConfiguration();
	}

	public interface ISpinEventsHandler {
		void OnSpinStarted();
		void OnSpinFailure();
		void OnSpinFinished();
	}

	/// <summary>
	/// Tracks regular and blue tokens and how many spins have been performed today.
	/// </summary>
	public interface ISpinTokenHandler {
		void ConsumeSpinTokens(int consumedTokens, System.Action onSaveSuccess, System.Action onSaveFailure);
		void SetNumberOfSpinsPerformedToday(int numberOfSpins, System.Action onFinished);
		int GetNumberOfSpinTokens();
		int GetNumberOfBlueSpinTokens();
		/// <summary>
		/// blue selects which token kind receives the amount.
		/// </summary>
		void GiveTokens(bool blue, int amount, System.Action callback);
		int GetNumberOfSpinsPerformedToday();
	}

	public interface IWheelOfFortune
	{
		/// <summary>
		/// Every dependency parameter is optional and defaults to null.
		/// </summary>
		void Init(List<WoFConfiguration> _rewardsConfigurations, ISpinTokenHandler _tokenHandler = null, IDateProvider _dateProvider = null, IRewardKeeper _rewardKeeper = null, ISpinEventsHandler _spinHandler = null);

		void SpinTheWheel();
		bool CanSpinTheWheel();
		bool RestorePendingReward();
		void CleanAndRefreshRewards();

		WoFReward GetWonReward();
		WoFConfiguration GetLastConfiguration();
		WoFConfiguration GetCurrentConfiguration();

		bool IsRotationStarted();
		bool IsRotationFinished();
		/// <summary>
		/// Progress and angle of the current rotation, read while it runs.
		/// </summary>
		float GetRotationProgress();
		float GetRotationInDegrees();
	}
}
