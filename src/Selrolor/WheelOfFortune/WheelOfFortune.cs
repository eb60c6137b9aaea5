/*
 * Runs one spin of a prize wheel, from the eligibility check to the finished animation. Init
 * stores the configurations sorted by Id along with the handlers. SpinTheWheel checks eligibility,
 * picks a weighted reward and then chains asynchronous callbacks: the reward keeper saves the
 * reward as pending, spin tokens are consumed, and the daily spin counter and last spin date are
 * updated. Only after that is rotationStarted set, so Update drives AnimateTheWheel until the pace
 * curve ends. A failure anywhere in the chain resets state and reports to the spin handler, while
 * RestorePendingReward jumps straight to the finished pose for a reward saved earlier.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TdF.ResourcesManagement;

namespace Selrolor.WheelOfFortune
{
	/// <summary>
	/// Wheel of fortune. Defines logic for rewards saving, spin start/finish condition check as well as wheel rotation animation.
	/// </summary>
	public class WheelOfFortune : MonoBehaviour, IWheelOfFortune
	{
		#region Animation parameters

		/// <summary>
		/// The curve maps normalized time to normalized progress, and GetRotationInDegrees
		/// multiplies that by targetRotation. The final frame forces progress to 1, so the wheel
		/// stops on targetRotation whatever value the curve ends at.
		/// </summary>
		[Header ("Animation parameters")]
		[Tooltip("Defines how wheel will be animated (linear/with deceleration etc.) - time range <0, 1>")]
		[SerializeField]
		private AnimationCurve spinAnimationPace = AnimationCurve.EaseInOut (0f, 0f, 1f, 1f);

		[Tooltip("Length of spinning animation in seconds")]
		[SerializeField]
		protected float spinAnimationLength = 5f;

		/// <summary>
		/// Bounds for the whole turns added before the target section. Both bounds are inclusive;
		/// see GetNumberOfTurnsToPerform.
		/// </summary>
		[SerializeField]
		private int minNumberOfTurnsAfterSpin = 3;
		[SerializeField]
		private int maxNumberOfTurnsAfterSpin = 10;

		#endregion


		#region Selection reward parameters

		/// <summary>
		/// Upper bound of the random roll in SpinTheWheel. SelectTheReward compares the roll
		/// against running sums of reward probabilities, so if those sum to less than this, rolls
		/// above the sum fall through to the most likely reward.
		/// </summary>
		[Header ("Selection reward parameters")]
		[Tooltip("Sum of probabilities for all rewards in the configuration")]
		[SerializeField]
		private float probabilityRange = 100f;

		#endregion


		#region Protected members

		protected List<WoFConfiguration> rewardsConfigurations;
		/// <summary>
		/// wonReward and lastConfiguration carry the selection across the asynchronous save and
		/// consume callbacks. CleanAndRefreshRewards nulls both.
		/// </summary>
		private WoFReward wonReward;
		protected WoFConfiguration lastConfiguration;

		/// <summary>
		/// Update animates only while rotationStarted is true and rotationFinished is false.
		/// </summary>
		private bool rotationStarted;
		private bool rotationFinished;
		private float rotationProgress;
		/// <summary>
		/// Total angle in degrees including whole turns, e.g. 1192.5 for 3 turns to the third of 8
		/// sections.
		/// </summary>
		private float targetRotation;
		/// <summary>
		/// Seconds since OnStartSpinSuccess. It is reset there, not in CleanAndRefreshRewards.
		/// </summary>
		private float animationTimer;

		protected ISpinTokenHandler tokenHandler;
		protected IDateProvider dateProvider;
		protected IRewardKeeper rewardKeeper;
		protected ISpinEventsHandler spinHandler;

		#endregion



		#region MonoBehaviour methods

		public WheelOfFortune()
		{

		}


		private void Update() {

			if (rotationStarted && !rotationFinished) {

				AnimateTheWheel (Time.deltaTime);
			}
		}

		#endregion





		#region IWheelOfFortune implementation
		
		public void Init(List<WoFConfiguration> _rewardsConfigurations, 
		                 ISpinTokenHandler _tokenHandler = null,
		                 IDateProvider _dateProvider = null, 
		                 IRewardKeeper _rewardKeeper = null, 
		                 ISpinEventsHandler _spinHandler = null) {

			this.rewardsConfigurations = _rewardsConfigurations;
			// Sorts the caller's list in place by ascending Id. Lists of zero or one item are left
			// as they are.
			if (rewardsConfigurations != null && rewardsConfigurations.Count > 1) {

				rewardsConfigurations.Sort ((WoFConfiguration config1, WoFConfiguration config2) => {
					return config1.Id.CompareTo(config2.Id);
				});
			}
			this.tokenHandler 	= _tokenHandler;
			this.dateProvider 	= _dateProvider;
			this.rewardKeeper 	= _rewardKeeper;
			this.spinHandler 	= _spinHandler;

			// Clears any previous reward and rotation state, so calling Init also stops an
			// unfinished spin from animating.
			CleanAndRefreshRewards ();
		}

		public void SpinTheWheel() {

			if (CanSpinTheWheel ()) {

				// Roll in [0, probabilityRange] for the cumulative pick. lastConfiguration was
				// just set by CanSpinTheWheel.
				wonReward = SelectTheReward (UnityEngine.Random.Range (0f, probabilityRange));

				// Nothing else happens until the keeper calls back: success continues in
				// OnSelectedRewardSaved, and failure resets through OnStartSpinFailure.
				rewardKeeper.SavePendingReward (wonReward, lastConfiguration, OnSelectedRewardSaved, OnStartSpinFailure);
			} else {

				OnStartSpinFailure ();
			}
		}

		public bool RestorePendingReward() {

			if (rewardKeeper != null) {

				// Overwrites the current selection with what the keeper holds. If either part is
				// null, the wheel is reset and false is returned.
				wonReward = rewardKeeper.GetPendingReward ();
				lastConfiguration = rewardKeeper.GetPendingConfiguration ();

				return RestoreRewardsIfPossible ();
			}
			return false;
		}

		public bool CanSpinTheWheel() {

			// Side effect: every check replaces lastConfiguration, which SpinTheWheel then relies
			// on.
			lastConfiguration = GetCurrentConfiguration ();
			
			return lastConfiguration != null &&
				lastConfiguration.RewardsList != null && lastConfiguration.RewardsList.Count > 0 &&
				tokenHandler != null && rewardKeeper != null &&
				(tokenHandler.GetNumberOfSpinTokens () >= lastConfiguration.PriceInTokens  || // user has enough spin tokens 
				 tokenHandler.GetNumberOfBlueSpinTokens () >= 1); // or at least one blue spin token				
		}

		public WoFConfiguration GetCurrentConfiguration()
		{
			if (rewardsConfigurations != null && rewardsConfigurations.Count > 0 && tokenHandler != null && dateProvider != null) {
				
				int daysAgoFromLastSpin = HowManyDaysAgoLastSpinWasMade ();
				// The stored count is used only when the last spin was today; any earlier day
				// counts as zero spins.
				int spinsPerformedToday = daysAgoFromLastSpin == 0 ? tokenHandler.GetNumberOfSpinsPerformedToday () : 0;
				List<WoFConfiguration> eligibleConfigurations = null;
				
				// if player did not spin the wheel today or has at least one blue spin token - select free wheel,
				// otherwise select premium wheel
				if (spinsPerformedToday == 0 || tokenHandler.GetNumberOfBlueSpinTokens () >= 1) {
					eligibleConfigurations = rewardsConfigurations.FindAll (c => c.Type == (int)WoFConfigType.Free);
				}
				else {
					eligibleConfigurations = rewardsConfigurations.FindAll (c => c.Type == (int)WoFConfigType.Premium);
				}
				
				if (eligibleConfigurations != null && eligibleConfigurations.Count > 0) {
					
					// sort biggest Id first
					eligibleConfigurations = eligibleConfigurations.OrderByDescending (c => c.Id).ToList ();


					// Returns the highest-Id configuration whose rarity condition passes. If none
					// passes, the highest-Id one is returned after logging an error.
					for( int i = 0; i < eligibleConfigurations.Count; i++) 
					{
						if ( ShopPackItem.RarityConditionsMet ( eligibleConfigurations[i].ConditionRarity, eligibleConfigurations[i].ConditionRarityAmount   ) )
						{
							return eligibleConfigurations[i];
						}
					}

					Debug.LogError ("WheelOfFortune::GetCurrentConfiguration - no WoFConfiguration met conditions - chosen first one");
					return eligibleConfigurations [0];
				}
				// Null when no configuration of the chosen type exists, which makes
				// CanSpinTheWheel refuse the spin.
				return null;
			}
			return null;
		}

		// Returns number of days since user spinned the wheel for the last time.
		// 0 - means that user already spinned the wheel today.
		// 1 - user spinned the wheel yesterday but did not do more spins today
		// bigger number => the wheel parameters will be the same (result of this function is the same as 1)
		private int HowManyDaysAgoLastSpinWasMade() 
		{
			TimeSpan currentDateUTC = dateProvider.GetCurrentDateUTC () - DateTime.MinValue;
			TimeSpan dateOfLastSpin = dateProvider.GetDateOfLastSpinUTC () - DateTime.MinValue;

			// Flooring the days since DateTime.MinValue gives a calendar day index, so the
			// difference counts midnights crossed. From 23:50 one day to 00:10 the next gives 1,
			// while 00:10 to 23:50 on the same day gives 0.
			int currentDay = (int) Math.Floor (currentDateUTC.TotalDays);
			int lastSpinDay = (int) Math.Floor (dateOfLastSpin.TotalDays);

			int diffInDays = currentDay - lastSpinDay;

			return diffInDays;
		}
		
		public WoFConfiguration GetLastConfiguration()
		{
			return lastConfiguration;
		}
		
		public void CleanAndRefreshRewards() {
			
			// Setting initial state for class members
			wonReward = null;
			lastConfiguration = null;
			
			rotationStarted = false;
			rotationFinished = false;
			
			rotationProgress = 0f;
			targetRotation = 0f;
		}

		public bool IsRotationStarted(){
			
			return rotationStarted;
		}
		
		public bool IsRotationFinished(){
			
			return rotationFinished;
		}
		
		public float GetRotationProgress(){
			
			return rotationProgress;
		}
		
		public float GetRotationInDegrees() {
			
			// Grows from 0 to targetRotation as progress goes from 0 to 1, e.g. progress 0.5 of
			// 1192.5 gives 596.25.
			return (rotationProgress * targetRotation);
		}
		
		public WoFReward GetWonReward() {
			
			return wonReward;
		}

		#endregion






		#region Rewards selection

		protected void AnimateTheWheel(float deltaTime) {
			
			animationTimer += deltaTime;
			
			// E.g. 2.5 s into a 5 s spin gives 0.5, which the default ease-in-out curve maps to
			// 0.5.
			float currentProgress = animationTimer / spinAnimationLength;
			
			if (currentProgress < 1f) {
				
				rotationProgress = spinAnimationPace.Evaluate (currentProgress);
			} else {
				
				// Progress is clamped to 1 on the final frame so the wheel stops exactly on
				// targetRotation. Setting rotationFinished stops Update from calling this method,
				// so OnSpinFinished fires once per spin.
				rotationProgress = 1f;
				rotationFinished = true;

				if (spinHandler != null) 
				{
					spinHandler.OnSpinFinished ();
				}
            }
		}
		
		protected WoFReward SelectTheReward(float randomValue)
		{
			if (lastConfiguration != null && lastConfiguration.RewardsList != null && lastConfiguration.RewardsList.Count > 0) {
				
				float minValue = 0;
				int maxIndex = 0;
				
				for(int i = 0 ;  i < lastConfiguration.RewardsList.Count ; i++) {
					
					// Running sum: with probabilities 20, 30, 50 and a roll of 35, the sums are 20
					// then 50, so index 1 wins. maxIndex tracks the most likely entry seen so far,
					// keeping the earlier one on ties.
					minValue += lastConfiguration.RewardsList[i].Probability;
					maxIndex = lastConfiguration.RewardsList[i].Probability > lastConfiguration.RewardsList[maxIndex].Probability ? i : maxIndex;

					if(randomValue <= minValue)
					{
						return lastConfiguration.RewardsList[i];
					}
				}
				
				// Reached only when the roll exceeds the sum of all probabilities.
				return lastConfiguration.RewardsList[maxIndex];
			}
			return null;
		}
		
		protected void CalculateTargetRotation(WoFReward reward, WoFConfiguration configuration, int numberOfTurns) {
			
			if (reward != null && configuration != null && configuration.RewardsList != null && configuration.RewardsList.Count > 0) {
				
				float fullTurn = 360f;
				// The reward's section is found by matching Order, and adding half a section
				// points at its centre. E.g. 8 rewards give 45° sections, so index 2 with 3 turns
				// yields 3·360 + 2.5·45 = 1192.5.
				float sectionStep = fullTurn / configuration.RewardsList.Count;
				int rewardIndex = configuration.RewardsList.FindIndex((rewardFromConfig) => {
					
					return rewardFromConfig.Order.Equals (reward.Order);
				});

				targetRotation = numberOfTurns * fullTurn + (rewardIndex + 0.5f) * sectionStep;
			} else {
				
				targetRotation = 0f;
			}
		}
		
		private void OnSelectedRewardSaved() {
			
			CalculateTargetRotation (wonReward, lastConfiguration, GetNumberOfTurnsToPerform());
			
			// A negative price is clamped to 0 before consuming.
			tokenHandler.ConsumeSpinTokens (Mathf.Max (lastConfiguration.PriceInTokens, 0), OnConsumeSpinTokensSuccess, OnConsumeSpinTokensFailure);
		}

		private bool RestoreRewardsIfPossible() {

			if (wonReward != null && lastConfiguration != null) {

				// A fresh random number of turns is drawn, but whole turns only add multiples of
				// 360°, so the resting position is the same. Marking the spin both started and
				// finished keeps Update from animating.
				CalculateTargetRotation (wonReward, lastConfiguration, GetNumberOfTurnsToPerform());

				rotationStarted = true;
				rotationFinished = true;
				rotationProgress = 1f;

				return true;
			} else {

				CleanAndRefreshRewards ();
				return false;
			}
		}
		
		private int GetNumberOfTurnsToPerform() {
			
			// Unity's integer Random.Range excludes its upper bound, so the +1 makes the range
			// inclusive: 3 to 10 with the defaults.
			return UnityEngine.Random.Range (minNumberOfTurnsAfterSpin, maxNumberOfTurnsAfterSpin + 1);
		}

		private void OnConsumeSpinTokensFailure() {
			
			// The pending reward is cleared before failure is reported. Whether clearing succeeds
			// or fails, the same failure path runs.
			rewardKeeper.ClearPendingReward (OnStartSpinFailure, OnStartSpinFailure);
		}
		
		private void OnConsumeSpinTokensSuccess() {
			
			DateTime dateOfLastSpinUTC = dateProvider.GetDateOfLastSpinUTC ();
			DateTime currentDateUTC = dateProvider.GetCurrentDateUTC ();

			// Compares date parts only. On the same day the counter is incremented; otherwise the
			// last spin date is first set to now and the counter restarts at 1. Both paths end in
			// OnStartSpinSuccess.
			if (dateOfLastSpinUTC.Date == currentDateUTC.Date) {
				int numberOfSpinsPerformedToday = tokenHandler.GetNumberOfSpinsPerformedToday();

				tokenHandler.SetNumberOfSpinsPerformedToday(numberOfSpinsPerformedToday + 1, OnStartSpinSuccess);
			} else {
				
				dateProvider.SetDateOfLastSpinUTC (currentDateUTC, () => {

					tokenHandler.SetNumberOfSpinsPerformedToday(1, OnStartSpinSuccess);
				});
			}
		}
		
		private void OnStartSpinSuccess() {
			
			// The timer is reset here, after tokens and counters are updated, so the animation
			// starts only at this point.
			rotationStarted = true;
			animationTimer = 0;
			
			if (spinHandler != null) {
				
				spinHandler.OnSpinStarted ();
			}
		}
		
		private void OnStartSpinFailure() {
			
			CleanAndRefreshRewards ();
			
			if (spinHandler != null) {
				
				spinHandler.OnSpinFailure ();
			}
		}
		
		#endregion
	}
}
