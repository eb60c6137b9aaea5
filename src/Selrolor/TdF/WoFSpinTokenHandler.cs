/*
 * Spends and grants spin tokens through PlayerInventory and keeps a daily spin counter in a
 * PlayerProfile property. ConsumeSpinTokens treats a count of 0 as a free spin, paid with one blue
 * token if the player has one. Otherwise it removes that many regular tokens. A sink analytics
 * event is sent for each removed item before the inventory call. GiveTokens adds blue or regular
 * tokens.
 */
using GameAnalyticsSDK;
using Selrolor.Authentication;
using Selrolor.WheelOfFortune;
using TdF.Player;

namespace Selrolor.TdF
{
	public class WoFSpinTokenHandler : ISpinTokenHandler
	{
		private const string NUMBER_OF_SPINS_PERFORMED_TODAY_PROPERTY_NAME = "numOfSpinsPerformedToday";
		
		public WoFSpinTokenHandler () {
		}

		#region ISpinTokenHandler implementation
		public void ConsumeSpinTokens (int consumedTokens, System.Action onSaveSuccess, System.Action onSaveFailure)
		{
			bool toRemove = false;
			// finish never changes, so when nothing is removed (a free spin with no blue token),
			// success is reported at once.
			bool finish = true;
            var toRemoveCollection = new Playlive.Entities.ItemsCollection();
			if (consumedTokens == 0) {
				if (GetAmountOfBlueSpinTokens() > 0) {
					toRemoveCollection.Add("SPIN_TOKEN_BLUE", 1);
					toRemove = true;
				}
			} else {
				toRemoveCollection.Add("SPIN_TOKEN", (uint)consumedTokens);
				toRemove = true;
			}
			if (toRemove) {
				if(toRemoveCollection != null && toRemoveCollection.Count > 0){
					foreach(var token in toRemoveCollection){
						GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, token.Key.Replace("_", string.Empty), token.Value, "WoF", "Used");
					}
				}
				PlayerInventory.Instance.RemoveItems (toRemoveCollection, (success) => {
					// Runs whatever the outcome and checks only regular tokens: the date is set
					// when at least one regular token remains after the call.
					if (GetNumberOfSpinTokens () >= 1) {
						PlayerProfile.Instance.SetDateOfLastWoFTokenUsed ();
					}
					if (success) {
						onSaveSuccess();
					} else {
						onSaveFailure ();
					}
				}, (ex) => {
					onSaveFailure ();
				});
			} else if(finish){
				onSaveSuccess();
			}
		}
		
		public void GiveTokens (bool blue, int amount, System.Action callback)
		{
            var toAddCollection = new Playlive.Entities.ItemsCollection();
			if (blue) {
				toAddCollection.Add("SPIN_TOKEN_BLUE", (uint)amount);
			} else {
				toAddCollection.Add("SPIN_TOKEN", (uint)amount);
			}
			// The source event is sent before the add completes, whatever its outcome.
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, (blue ? "SPIN_TOKEN_BLUE" : "SPIN_TOKEN").Replace("_", string.Empty), amount, "Reward", "WoF");
			PlayerInventory.Instance.AddItems(toAddCollection, (success) => {
				if (callback != null)
				{
					// The callback gets no result, and it runs the same way on success, failure or
					// exception.
					callback();
				}
			}, (ex) => {
				if (callback != null)
				{
					callback();
				}
			});
		}
		
		public int GetNumberOfSpinsPerformedToday ()
		{
			// Returns 0 when the property is not set.
			return PlayerProfile.Instance.GetPropertyAsInt (NUMBER_OF_SPINS_PERFORMED_TODAY_PROPERTY_NAME, 0);
		}
		
		public int GetNumberOfSpinTokens ()
		{
			return GetAmountOfSpinTokens();
		}
		
		public int GetNumberOfBlueSpinTokens()
		{
			return GetAmountOfBlueSpinTokens ();
		}
		
		public static int GetAmountOfSpinTokens(){
            return PlayerInventory.Instance.GetAmountOfItemsPlayerHas("SPIN_TOKEN");
		}
		
		public static int GetAmountOfBlueSpinTokens(){
            return PlayerInventory.Instance.GetAmountOfItemsPlayerHas("SPIN_TOKEN_BLUE");
		}

		public void SetNumberOfSpinsPerformedToday (int numberOfSpins, System.Action onFinished)
		{
			// Only sets the property; no UpdateProfile call is made here. onFinished runs at once.
			PlayerProfile.Instance.SetProperty (NUMBER_OF_SPINS_PERFORMED_TODAY_PROPERTY_NAME, numberOfSpins);
            onFinished();
		}
		#endregion
	}
}
