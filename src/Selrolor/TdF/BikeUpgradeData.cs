/*
 * Tracks one cyclist's bike: the item label of each of five parts, a level derived from where that
 * label sits in the item database, and at most one pending part upgrade with its grant time and
 * mechanic. SetNewBikeUpgrade starts an upgrade, ReduceUpgradeTime moves its finish earlier and
 * ClaimUpgrade installs the part and clears the pending state. Each of the three hands the object
 * to BikeManager. The speed-up price comes from the remaining time through three static factors.
 */
using System;
using UnityEngine;
using System.Linq;

using TdF.ResourcesManagement;
using TdF.Player;

namespace Selrolor.TdF {
	 public class BikeUpgradeData {

		/// <summary>
		/// Static, so one set of pricing factors is shared by all instances; they stay 0 until
		/// assigned.
		/// </summary>
		public static float SpeedUpFactorA;
		public static float SpeedUpFactorB;
		public static float SpeedUpFactorC;

		/// <summary>
		/// -1 means not resolved yet; GetCyclistId retries the lookup while it is negative.
		/// </summary>
		private int cyclistId = -1;
		private string _CyclistItemLabel;
		public DateTime DateOfGrantingUpgrade;
		private string _partToBeGranted;

		public int MechanicIndex;
		public int FrameLevel = 1;
		public int HandlebarLevel = 1;
		public int PedalLevel = 1;
		public int ShifterLevel = 1;
		public int WheelLevel = 1;

		public string FrameLabel;
		public string HandlebarLabel;
		public string PedalLabel;
		public string ShifterLabel;
		public string WheelLabel;

		public float SpeedUpPriceFactor = 1.0f;

		public BikePartType BikePartToBeGranted;


		public BikeUpgradeData( string _cyclistItemLabel, int _mechanicIndex, DateTime _dateOfGrantingUpgrade, float _speedUpPriceFactor = 1.0f,
								string _partToBeGranted = null, string _frameLabel = null, string _handlebarLabel = null, string _pedalLabel = null,
								string _shifterLabel = null, string _wheelLabel = null) {

			CyclistItemLabel = _cyclistItemLabel;
			MechanicIndex				= _mechanicIndex;
			DateOfGrantingUpgrade		= _dateOfGrantingUpgrade;
			PartToBeGranted				= _partToBeGranted;
			SpeedUpPriceFactor			= _speedUpPriceFactor;

			//initialize bike parts
			FrameLabel   = _frameLabel		!= null ? _frameLabel	 : global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames	 [0].label;
			HandlebarLabel = _handlebarLabel != null ? _handlebarLabel : global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars[0].label;
			PedalLabel   = _pedalLabel		!= null ? _pedalLabel	 : global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals	 [0].label;
			ShifterLabel = _shifterLabel	!= null ? _shifterLabel	 : global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters	 [0].label;
			WheelLabel   = _wheelLabel		!= null ? _wheelLabel	 : global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels	 [0].label;

			// Levels use the raw arguments, not the defaulted labels, so an omitted part gets
			// level 1, matching the first item chosen above.
			RefreshParams( _frameLabel, _handlebarLabel, _pedalLabel, _shifterLabel, _wheelLabel );
		}


		public string CyclistItemLabel {
			get { return _CyclistItemLabel; }
			set {
				_CyclistItemLabel = value;
				cyclistId = BikeManager.GetCyclistIdFromCyclistItemLabel(_CyclistItemLabel);
			}
		}

		public string PartToBeGranted {
			get { return _partToBeGranted; }
			set {
				_partToBeGranted = value;
				// Setting null keeps the previous BikePartToBeGranted, so only PartToBeGranted
				// shows whether an upgrade is pending.
				if( _partToBeGranted != null )
					BikePartToBeGranted = BikeManager.FindBikePartTypeFromLabel( _partToBeGranted );
			}
		}

		public int RemainingTimeInSeconds {
			get {
				if( PartToBeGranted == null )
					return 0;

				else {
					// Whole seconds until the grant date, clamped to 0 once it has passed.
					return Math.Max((int)(DateOfGrantingUpgrade - ServerTime.Now).TotalSeconds, 0);
				}
			}
		}

		public int SpeedUpPrice {
			get {
				int remainingTime = RemainingTimeInSeconds;
				if( remainingTime == 0 )
					return 0;

				// A 0.5, B 0.5, C 2 and 400 seconds left give floor(0.5 * 20 + 2) = 12, and a
				// factor of 1.5 gives 18.
				return Mathf.RoundToInt( Mathf.FloorToInt( SpeedUpFactorA * Mathf.Pow( remainingTime, SpeedUpFactorB ) + SpeedUpFactorC ) * SpeedUpPriceFactor );
			}
		}

		public int GetLevelOfBikePart( BikePartType part ) {
			switch( part ) {
				case BikePartType.FRAME:    return FrameLevel;
				case BikePartType.HANDLEBAR:return HandlebarLevel;
				case BikePartType.PEDAL:    return PedalLevel;
				case BikePartType.SHIFTER:  return ShifterLevel;
				case BikePartType.WHEEL:    return WheelLevel;
				default:                    return 1;
			}
		}

		public int GetLevelOfUpgradingBikePart() {
			return GetLevelOfBikePart( BikePartToBeGranted );
		}

		public void SetNewBikeUpgrade(BikePartType part, int mechanicIndex, string label, float speedupPriceFactor, DateTime dateOfGrantingUpgrade, Action callback, Action<Exception> errorCallback) {
			MechanicIndex			= mechanicIndex;
			DateOfGrantingUpgrade	= dateOfGrantingUpgrade;
			PartToBeGranted			= label;
			SpeedUpPriceFactor		= speedupPriceFactor;

			BikeManager.Instance.UpdateCyclistBikesData( this, callback, errorCallback, true );

			global::TdF.Player.PlayerProfile.Instance.SetStepDone( "BikeUpgradeStart" );
		}

		/// <summary>
		/// Level is the label's 1-based position in its database list, so the first item is level 1
		/// and a label not found gives -1 + 1 = 0.
		/// </summary>
		private void RefreshParams(string _frameLabel = null, string _handlebarLabel = null, string _pedalLabel = null, string _shifterLabel = null, string _wheelLabel = null) {

			FrameLevel     = _frameLabel	   != null ? global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames	 .FindIndex(i => i.label.Equals(_frameLabel))     + 1 : 1;
			HandlebarLevel = _handlebarLabel != null ? global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars.FindIndex(i => i.label.Equals(_handlebarLabel)) + 1 : 1;
			PedalLevel     = _pedalLabel	   != null ? global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals	 .FindIndex(i => i.label.Equals(_pedalLabel))     + 1 : 1;
			ShifterLevel   = _shifterLabel	!= null ? global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters	 .FindIndex(i => i.label.Equals(_shifterLabel))   + 1 : 1;
			WheelLevel     = _wheelLabel	   != null ? global::TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels	 .FindIndex(i => i.label.Equals(_wheelLabel))     + 1 : 1;
		}

		public void ReduceUpgradeTime( TimeSpan reductionTime, Action callback, Action<Exception> errorCallback, bool save = true ) {
			// Once the date passes ServerTime.Now, RemainingTimeInSeconds and SpeedUpPrice drop to
			// 0.
			DateOfGrantingUpgrade -= reductionTime;
			BikeManager.Instance.UpdateCyclistBikesData( this, callback, errorCallback, save );
		}

		public void ClaimUpgrade( Action callback, Action<Exception> errorCallback ) {

			// Runs before PartToBeGranted is cleared below, since the label copied into the slot
			// comes from it.
			switch( BikePartToBeGranted ) {
				case BikePartType.FRAME:    FrameLabel		= PartToBeGranted; break;
				case BikePartType.HANDLEBAR:HandlebarLabel	= PartToBeGranted; break;
				case BikePartType.PEDAL:    PedalLabel		= PartToBeGranted; break;
				case BikePartType.SHIFTER:  ShifterLabel	= PartToBeGranted; break;
				case BikePartType.WHEEL:    WheelLabel		= PartToBeGranted; break;
			}
			RefreshParams( FrameLabel, HandlebarLabel, PedalLabel, ShifterLabel, WheelLabel );
			PartToBeGranted = null;
			// Grant date now and mechanic -1 mark that no upgrade is running; the save flag sent
			// to BikeManager is false here, unlike SetNewBikeUpgrade.
			DateOfGrantingUpgrade = ServerTime.Now;
			MechanicIndex = -1;

			BikeManager.Instance.UpdateCyclistBikesData( this, callback, errorCallback, false );

			global::TdF.Player.PlayerProfile.Instance.SetStepDone( "BikeUpgradeFinish" );
		}

		public int GetCyclistId() {
			if( cyclistId < 0 && CyclistItemLabel != null ) {
				cyclistId = BikeManager.GetCyclistIdFromCyclistItemLabel( CyclistItemLabel );
			}
			return cyclistId;
		}

		public bool IsUpgradeInQueue() {

			BikeUpgradeItem bikeUpgradeItem = BikeManager.Instance.GetBikeUpgradeItemFromUpgradeData(this);

			// True only while more seconds remain than the matching upgrade item's UpgradeTime; no
			// matching item gives false.
			if (bikeUpgradeItem != null && RemainingTimeInSeconds > bikeUpgradeItem.UpgradeTime)
				return true;

			return false;
		}
		
	}
}
