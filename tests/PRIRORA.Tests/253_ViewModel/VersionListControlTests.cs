using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;
using PRIRORA.ViewModel.Versioning;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// The version list control that the updaters make per component (253's VersionDataListAssignerControl, the
    /// VersionDataListAssignerControl of 193's LiveUpdater): the versions its function shows reach the console cache.
    /// </summary>
    public class VersionListControlTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void TheVersionsItsFunctionShowsAreKeptInTheCacheUnderItsComponent()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                // A fresh assigner, so the control made here does not clash with other tests' ones.
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var cache = new BroadcastVersionDataCache();
                var function = new EchoFunction("TileFirmwareVersionData");
                var control = new global::ViewModel.VersionDataListAssignerControl(VersionedComponent.TileFirmware, "TileFirmwareVersionData", cache);
                TheAssigner.TheAssigner.AssignById(control, function.Id);

                function.SendToDisplays(new VersionListValueEventArgs(new VersionData("Tile 3", "1.0", "1.1", "Update required", true, card: 3)));

                var table = new VersionDataTable<VersionedComponent>();
                cache.AddToTable(table);
                Assert.Equal(1, table.Rows.Count);
                Assert.Equal(VersionedComponent.TileFirmware, table.GetComponentAtRow(0));
                Assert.Equal(3, table.Rows[0]["Card"]);
            }
            finally
            {
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
