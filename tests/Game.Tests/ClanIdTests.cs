using System.Collections.Generic;
using Selrolor.Social.Clans;
using Xunit;

namespace Game.Tests
{
    public class ClanIdTests
    {
        [Fact]
        public void IdempotencyIdsStrictlyIncreaseEvenWithinOneTick()
        {
            var seen = new List<long>();
            for (int i = 0; i < 1000; i++)
                seen.Add(long.Parse(IdempotencyUniqueIdGenerator.UtcNowTicks));
            for (int i = 1; i < seen.Count; i++)
                Assert.True(seen[i] > seen[i - 1]);
        }
    }
}
