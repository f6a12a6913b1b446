using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Master;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The tablet's master page on functions of the local assigner: a line per wet master bus and
    /// one per dry master, each bound at its number.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class MasterVmTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NameFunction : AssignerFunction
        {
            public NameFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void SendText(string text) => SendToDisplays(new TextValueEventArgs(text));

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".079m." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        [Fact]
        public void The_master_page_binds_a_line_per_master_bus_and_per_dry_master_at_its_number()
        {
            var assigner = s_assigner.Value;
            var prefix = Unique("Tablet");
            // The master count is read from the regularity ranges in the platform's config folder.
            var platform = ProcessUtil.SoftwarePlatform;
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            MasterVm page;
            try
            {
                page = new MasterVm { OptionalInstancePrefix = prefix };
                page.Load();
            }
            finally
            {
                ProcessUtil.SetSoftwarePlatform(platform);
            }
            var third = page.Masters[2];
            var name = new NameFunction(Unique("Name"));
            assigner.AssignById(third.Name.ControlId, name.Id);

            name.SendText("Main L/R");

            Assert.Equal(AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerMaster), page.Masters.Count);
            Assert.Equal(Enumerable.Range(1, 6), page.DryMasters.Select(master => master.Select.ControlId.Index));
            Assert.Equal(prefix + "MasterDetails.Name", third.Name.ControlId.Name);
            Assert.Equal(3, third.Name.ControlId.Index);
            Assert.Equal(AssignerRegularity.PerChan, third.Name.ControlId.Regularity);
            Assert.Equal(prefix + "DryMasterDetails.Select", page.DryMasters[5].Select.ControlId.Name);
            Assert.Equal("Main L/R", third.Name.Value);
        }
    }
}
