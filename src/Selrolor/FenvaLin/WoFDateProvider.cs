/*
 * Keeps the wheel's clock. The current time comes from server time, and the last spin time is kept
 * on the player profile as a tick-count string.
 */
using UnityEngine;
using TdF.Player;
using System;
using Selrolor.WheelOfFortune;

namespace Selrolor.FenvaLin
{
    public class WoFDateProvider : IDateProvider
    {
		private const string LAST_SPIN_UTC_FIELD_NAME = "wofLastSpinDate";

        public DateTime GetCurrentDateUTC()
        {
            return ServerTime.Now;
        }

        public DateTime GetDateOfLastSpinUTC()
        {
            string dateString = PlayerProfile.Instance.GetPropertyAsString(LAST_SPIN_UTC_FIELD_NAME);
            // A missing or empty value gives 0 ticks, which is DateTime.MinValue. Any other
            // non-numeric text makes long.Parse throw.
            long dateTicks = !string.IsNullOrEmpty(dateString) ? long.Parse(dateString) : 0;
            return new DateTime(dateTicks);
        }

        public void SetDateOfLastSpinUTC(DateTime currentTime, Action onFinished)
        {
            PlayerProfile.Instance.SetProperty(LAST_SPIN_UTC_FIELD_NAME, currentTime.Ticks.ToString());
            onFinished();
        }
    }
}
