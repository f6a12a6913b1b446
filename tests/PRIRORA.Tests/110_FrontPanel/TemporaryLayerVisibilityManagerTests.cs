using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Helper;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    /// <summary>
    /// The front panel's start makes the manager and initialises it for both modes; it watches the query state and the
    /// path link mode functions and switches the other mode off when one comes on.
    /// </summary>
    public class TemporaryLayerVisibilityManagerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>A function whose displayed value the test sets, keeping the inputs it gets.</summary>
        private sealed class Probe : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public Probe(string name, AssignerRegularity regularity, ValueEventArgs initial)
                : base(name, regularity, 0, 0, DisplayAs.DisplayAsSwitch, initial)
            {
            }

            public void Show(ValueEventArgs value)
            {
                SendToDisplays(value);
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        [Fact]
        public void QueryModeAndPathLinkModeSwitchEachOtherOff()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                {
                    new TestAssigner();
                }
            }
            var queryState = new Probe("QueryManager.QueryAssignState", AssignerRegularity.PerScreen, LedValueEventArgs.Off);
            var unquery = new Probe("QueryManager.Unquery", AssignerRegularity.PerScreen, LedValueEventArgs.Off);
            var pathLinkMode = new Probe("PathLink.Mode", AssignerRegularity.PerConsole, EnumValueEventArgs<PathLinkMode>.GetEnumValueEventArgs(PathLinkMode.Disabled));
            new TemporaryLayerVisibilityManager().Initialise(true, true);

            // Path link on while no query is shown: nothing is switched off.
            pathLinkMode.Show(EnumValueEventArgs<PathLinkMode>.GetEnumValueEventArgs(PathLinkMode.QuickLink));
            Assert.Empty(pathLinkMode.Inputs);
            Assert.Empty(unquery.Inputs);

            // A query comes on: path link is set back to disabled.
            queryState.Show(LedValueEventArgs.On);
            var sent = Assert.IsType<EnumValueEventArgs<PathLinkMode>>(Assert.Single(pathLinkMode.Inputs));
            Assert.Equal(PathLinkMode.Disabled, sent.EnumValue);

            // Path link comes on while the query is shown: the clear query switch is pressed.
            pathLinkMode.Show(EnumValueEventArgs<PathLinkMode>.GetEnumValueEventArgs(PathLinkMode.Copy));
            var press = Assert.IsType<SwitchValueEventArgs>(Assert.Single(unquery.Inputs));
            Assert.Equal(SwitchEventType.Press, press.SwitchValue);
        }
    }
}
