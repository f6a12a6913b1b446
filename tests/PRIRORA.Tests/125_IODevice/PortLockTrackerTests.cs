using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class PortLockTrackerTests
    {
        [Fact]
        public void EachRankKeepsItsOwnPortLocksAndReportsEveryChange()
        {
            var tracker = new MenuInfoServerLayout { PrintStub = 2 };
            var seen = new List<BookmarkStreamServerLayout>();
            tracker.activeManager += (sender, e) => seen.Add(e);

            tracker.QuoteReference(1, true, RedundancyRank.Backup);
            Assert.Equal(RedundancyRank.Backup, seen[0].DspCoreRedundancyRank);
            Assert.Equal(1, seen[0].Index);
            Assert.Equal(PortLock.Locked, seen[0].Status);

            seen.Clear();
            tracker.DisconnectAspect(RedundancyRank.Main);
            Assert.Equal(new[] { PortLock.Unlocked, PortLock.Unlocked }, seen.ConvertAll(e => e.Status).ToArray());

            seen.Clear();
            tracker.DisconnectAspect(RedundancyRank.Backup);
            Assert.Equal(new[] { PortLock.Unlocked, PortLock.Locked }, seen.ConvertAll(e => e.Status).ToArray());

            Assert.Throws<ArgumentOutOfRangeException>(() => tracker.QuoteReference(2, true, RedundancyRank.Main));
        }
    }
}
