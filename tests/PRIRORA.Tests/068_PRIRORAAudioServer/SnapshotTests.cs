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

        [Fact]
        public void ACellOutsideTheFilterableSetsHasNoCrossfadeAndIsNotSetInASceneFilter()
        {
            // A cue fire asks the crossfade filter for every stored cell: one outside the filterable sets (a bay's
            // layer settings, a console function with no section) switches at once.
            var crossfade = new CrossfadeFilter();
            Assert.Equal(0, crossfade.GetSwitchAtMilliseconds(AssignerRegularity.PerBay, 0, AutoSection.Layers));
            Assert.Equal(0, crossfade.GetStartTimeMilliseconds(AssignerRegularity.PerConsole, 0, AutoSection.NotSet));
            Assert.Equal(0, crossfade.GetDurationMilliseconds(AssignerRegularity.PerConsole, 0, AutoSection.NotSet));

            // A partial snapshot's filter (the snapshot copy) is given unused sections; only the filterable ones are set.
            var scene = new PRIRORA.AudioServer.CueAutomation.PerSceneFilter();
            scene.ClearAllToFalse();
            scene.SetRegularRegularitySectionStore(1, AssignerRegularity.PerChan, AutoSection.NotSet, true);
            scene.SetRegularRegularitySectionStore(1, AssignerRegularity.PerChan, AutoSection.Fader, true);
            Assert.False(scene.Store(1, AssignerRegularity.PerChan, AutoSection.NotSet));
            Assert.True(scene.Store(1, AssignerRegularity.PerChan, AutoSection.Fader));
            Assert.False(scene.Store(2, AssignerRegularity.PerChan, AutoSection.Fader));
        }
    }
}
