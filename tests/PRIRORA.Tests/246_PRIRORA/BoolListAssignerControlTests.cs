using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>
    /// The bool list control that a Blacklight port shows its bridge device's PSU
    /// statuses with: it shows the list its function displays.
    /// </summary>
    public class BoolListAssignerControlTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Displays what the test gives it.</summary>
        private sealed class StatusFunction : AssignerFunction
        {
            public StatusFunction(string name)
                : base(name, AssignerRegularity.PerBlacklightCard, 1, 0, DisplayAs.DisplayAsBoolList, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void ThePsuStatusControlShowsTheBoolListItsFunctionDisplays()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                TheAssigner assigner;
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                var psuStatus = new BoolListAssignerControlViewModel();
                psuStatus.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerBlacklightCard, Regular = 1 }, "BlacklightBridgeDevicePsuStatus");
                var function = new StatusFunction("Test.246.BlacklightBridgeDevicePsuStatus");
                assigner.AssignById(psuStatus.ControlId, function.Id);
                var changes = 0;
                psuStatus.PropertyChanged += (sender, e) => changes += e.PropertyName == nameof(BoolListAssignerControlViewModel.BoolList) ? 1 : 0;

                function.SendToDisplays(new BoolListValueEventArgs(new List<bool> { true, false }));

                Assert.Equal(new[] { true, false }, psuStatus.BoolList);
                Assert.Equal(1, changes);
            }
            finally
            {
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
