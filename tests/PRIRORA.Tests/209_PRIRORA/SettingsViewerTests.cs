using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    public class SettingsViewerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static NetworkFunctionId Id(string name) =>
            new NetworkFunctionId(name + "." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

        private static TextAssignerFunction Publish(NetworkFunctionId id, ValueEventArgs value) =>
            new TextAssignerFunction(id.Name, id.Regularity, id.Regular, id.Index, value);

        [Fact]
        public void TheDanteOwnershipNameFollowsItsSettingAndFallsBackToTheConsoleName()
        {
            Assert.NotNull(s_assigner.Value);
            Publish(new NetworkFunctionId("ConsoleNameSetting", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), new TextValueEventArgs("Desk A"));
            var ownershipName = Publish(new NetworkFunctionId("Dante.OwnershipName", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), new TextValueEventArgs("Stage"));
            var viewer = new DanteOwnershipNameSettingViewer();
            var names = new List<string>();
            viewer.CurrentNameChanged += (s, e) => names.Add(e.TxtValue);

            Assert.Equal("Stage", viewer.CurrentName);

            ownershipName.SendValue("");

            Assert.Equal("Desk A", viewer.CurrentName);
            Assert.Contains("Desk A", names);
        }

        [Fact]
        public void ABoolSettingReadsTheSwitchValueAndFalseForAnotherType()
        {
            Assert.NotNull(s_assigner.Value);
            var onId = Id("Enabled");
            Publish(onId, BoolValueEventArgs.True);
            var textId = Id("NotABool");
            Publish(textId, new TextValueEventArgs("yes"));

            Assert.True(new BoolSettingViewer(onId).GetBoolValue());
            Assert.False(new BoolSettingViewer(textId, BoolValueEventArgs.True).GetBoolValue());
        }

        [Fact]
        public void ARealSettingGivesOneWithoutAValueAndRoundsHalvesToEven()
        {
            Assert.NotNull(s_assigner.Value);
            var id = Id("OperatingLevel");
            var function = Publish(id, new RealValueEventArgs(2.5));
            var viewer = new RealSettingViewer(id);

            Assert.Equal(2, viewer.GetIntValue());
            Assert.Equal(1.0, new RealSettingViewer(Id("Missing")).GetRealValue());

            function.SetOutputValidity(OutputValidity.OutputInvalid);

            Assert.Equal(1.0, viewer.GetRealValue());
        }

        [Fact]
        public void AnEnumSettingReadsItsEnumAndTheDefaultEnumForAnotherType()
        {
            Assert.NotNull(s_assigner.Value);
            var id = Id("ConsolePhysicalModel");
            Publish(id, EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.L550));
            var wrongId = Id("ConsoleModel");
            Publish(wrongId, new TextValueEventArgs("L550"));

            Assert.Equal(PhysicalModel.L550, new EnumSettingViewer<PhysicalModel>(id).GetValue());
            Assert.Equal(default(Model), new EnumSettingViewer<Model>(wrongId, EnumValueEventArgs<Model>.GetEnumValueEventArgs(Model.L300)).GetValue());
        }

        [Fact]
        public void AFrameRateSettingDefaultsToTwentyFiveFramesWithoutDrop()
        {
            Assert.NotNull(s_assigner.Value);
            var rate = new FrameRateSettingViewer(Id("VideoFrameRate")).GetFrameRate();

            Assert.Equal(25, rate.FrameRate);
            Assert.False(rate.IsDropFrame);
        }

        [Fact]
        public void TheLicenceViewerHoldsTheFeaturesSentAndRefusesThemWhileTheyAreRefusedOrInvalid()
        {
            Assert.NotNull(s_assigner.Value);
            var sent = new LicensedFeaturesValueEventArgs(new Dictionary<LicenceFeatures.LicensedFeature, bool> { { LicenceFeatures.LicensedFeature.DynamicAutomation, false } });
            var features = Publish(new NetworkFunctionId("LicensedFeatures", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here), sent);
            var viewer = new PRIRORA.RalneRen.Platform.LicenceViewer.LicenceViewer();

            Assert.Same(sent, viewer.GetLicensedFeatures());
            Assert.False(viewer.GetLicensedFeatures().IsFeatureLicensed(LicenceFeatures.LicensedFeature.DynamicAutomation));

            features.SetOutputValidity(OutputValidity.OutputInvalid);

            Assert.NotSame(sent, viewer.GetLicensedFeatures());
        }

        private sealed class VisiblePowerStatusManager : PowerStatusManager
        {
            public VisiblePowerStatusManager(Dictionary<PhysicalModel, int> numValid) : base(false, numValid) { }

            public IReadOnlyList<PsuStatusAssignerFunction> Supplies => PsuStatusAssignerFunctions;
        }

        [Fact]
        public void ThePowerStatusManagerValidatesOnlyTheSuppliesTheCurrentPhysicalModelHas()
        {
            Assert.NotNull(s_assigner.Value);
            var model = Publish(new NetworkFunctionId("ConsolePhysicalModel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.L300));
            new PhysicalModelSettingViewer();
            var manager = new VisiblePowerStatusManager(new Dictionary<PhysicalModel, int> { { PhysicalModel.L100, 1 } });
            int second = 0;
            manager.Supplies[1].OnPsuBad += (s, e) => second++;

            manager.Supplies[1].IndicatePsuBad();
            model.SendToDisplays(EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.L100));
            manager.Supplies[1].IndicatePsuBad();

            Assert.Equal(PhysicalModel.L100, PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue());
            Assert.Equal(1, second);
        }
    }
}
