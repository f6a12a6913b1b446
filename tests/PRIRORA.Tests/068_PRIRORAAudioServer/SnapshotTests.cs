using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerSnapshots
{
    /// <summary>
    /// Snapshots (068): a snapshot's upgrade is announced before and after its mementos move; the global filter
    /// stores and recalls each filterable path regularity's sections and refuses the rack objects.
    /// </summary>
    public class SnapshotTests
    {
        static SnapshotTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void AnUpgradeIsAnnouncedBeforeAndAfterItRuns()
        {
            var snapshot = new Snapshot();
            var heard = new List<string>();
            EventHandler<SnapshotUpgradeDowngradeEventArgs> start = (s, e) => heard.Add("start " + e.AutomationVersion + " " + (e.Snapshot == snapshot));
            EventHandler<SnapshotUpgradeDowngradeEventArgs> complete = (s, e) => heard.Add("complete " + e.AutomationVersion);
            EventHandler<SnapshotUpgradeDowngradeEventArgs> downgrade = (s, e) => heard.Add("downgrade");
            Snapshot.SnapshotUpgradeStart += start;
            Snapshot.SnapshotUpgradeComplete += complete;
            Snapshot.SnapshotDowngradeStart += downgrade;
            try
            {
                snapshot.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, 7);
            }
            finally
            {
                Snapshot.SnapshotUpgradeStart -= start;
                Snapshot.SnapshotUpgradeComplete -= complete;
                Snapshot.SnapshotDowngradeStart -= downgrade;
            }
            Assert.Equal(new[] { "start 7 True", "complete 7" }, heard);
        }

        [Fact]
        public void TheGlobalFilterKeepsEachRegularitysSectionsAndRefusesRackObjects()
        {
            var filter = new GlobalFilter();
            filter.SetRegularitySectionStore(AssignerRegularity.PerChan, AutoSection.Fader, false);
            filter.SetRegularitySectionStore(AssignerRegularity.PerAux, AutoSection.Fader, true);

            Assert.False(filter.Store(1, AssignerRegularity.PerChan, AutoSection.Fader));
            Assert.True(filter.Store(1, AssignerRegularity.PerAux, AutoSection.Fader));
            // The paths named in AutomationFilterableRegularities.cfg are filtered; the console's functions are not.
            Assert.True(filter.InquiredOf(AssignerRegularity.PerChan, AutoSection.Fader));
            Assert.False(AssignerRegularity.PerConsole.AutomationFilterable());
            Assert.False(filter.InquiredOf(AssignerRegularity.PerConsole, AutoSection.Fader));
            Assert.Throws<ArgumentException>(() => filter.Store(1, AssignerRegularity.PerRackObject, AutoSection.Fader));
            // The server's path formatters and effects rack slots ask for their own sections.
            Assert.True(filter.Recall(1, AssignerRegularity.PerChan, AutoSection.Format));
            Assert.True(filter.Recall(1, AssignerRegularity.PerRackSlot, AutoSection.FxType));
            // The mute group masters ask for a cell outside both filterable sets: answered, not marked.
            Assert.True(filter.Recall(0, AssignerRegularity.PerConsole, AutoSection.MuteGroup));
            Assert.False(filter.InquiredOf(AssignerRegularity.PerConsole, AutoSection.MuteGroup));
        }
    }
}
