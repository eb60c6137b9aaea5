using System;
using System.Threading;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Idempotent UniqueIdGenerator that always returns a new Unique Id with
    /// non-repeating incrementing UTC timestamp in ticks, up to 100 nanosecond precision for .NET
    /// </summary>
    public class IdempotencyUniqueIdGenerator
    {
        /// <summary>
        /// Seeded at type load so the first id is never older than the moment the class was first
        /// used.
        /// </summary>
        private static long lastTimeStamp = DateTime.UtcNow.Ticks;

        /// <summary>
        /// Each read yields a tick count strictly greater than any earlier read, even when the
        /// clock stalls or goes backwards.
        /// </summary>
        public static string UtcNowTicks
        {
            get
            {
                long original, newValue;
                do
                {
                    original = lastTimeStamp;
                    long now = DateTime.UtcNow.Ticks;
                    // If the clock has not advanced past the last id, step one tick past it
                    // instead so ids stay unique.
                    newValue = Math.Max(now, original + 1);
                } while (Interlocked.CompareExchange
                             (ref lastTimeStamp, newValue, original) != original);

                return newValue.ToString();
            }
        }
    }
}
