using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.BulkIO;
using PRIRORA.Tests.LocalIOGenericControl;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The console's FX loop controller (the MEF global controller on the effects loop sub host, which 135's
    /// show items read) composed and initialised as the program does. Not constructed: its constructor makes
    /// the MADI range over the audio engine's FX loop connector; it holds what the constructor would (a range of
    /// one fresh connector on BulkIO's test DSP card, the program's sub host lookup, the default title).
    /// </summary>
    [Collection("Routing engine")]
    public class GlobalFxLoopControllerTests
    {
        private sealed class NodeLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        private static readonly Lazy<GlobalFxLoopController> Composed = new Lazy<GlobalFxLoopController>(() =>
        {
            LocalTriggerIORegistryTests.Registry();
            // The options (the FX loop's channel count) read the platform's settings folder.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            try
            {
                var rate = new TestSampleRateStatus();
                rate.Set(SampleRate.Rate48000);
                var range = (MadiIoRange)FormatterServices.GetUninitializedObject(typeof(MadiIoRange));
                Set(range, typeof(MadiIoRange), "sampleRateStatus", rate);
                Set(range, typeof(MadiIoRange), "madiConnectors", MadiConnector.CreateRange(new[] { 70 }, new[] { 0 }, new[] { 0 }, rate, BulkIOFixture.DspCard, BulkIOFixture.DspCard));
                var controller = (GlobalFxLoopController)FormatterServices.GetUninitializedObject(typeof(GlobalFxLoopController));
                Set(controller, typeof(BulkIOFamilyController), "madiIoRange", range);
                Set(controller, typeof(BulkIOFamilyController), "subHostLookup", SubHostLookup.Instance);
                Set(controller, typeof(GlobalFxLoopController), "m_deviceControllerTitle", "FX Loop");
                Set(controller, typeof(GlobalFxLoopController), "m_deviceControllerShortName", "FX");

                var container = new CompositionContainer(new TypeCatalog(
                    typeof(BulkIOFamilyController).GetNestedType("ImportedControllersConfigurator", BindingFlags.NonPublic)));
                container.ComposeExportedValue<IEnvironment>(BulkIOFixture.Environment);
                container.ComposeParts(controller);
                return controller;
            }
            finally
            {
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        });

        private static void Set(object target, Type type, string field, object value) =>
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        [Fact]
        public void Initialising_builds_the_FX_loop_range_on_the_effects_loop_regularity()
        {
            GlobalFxLoopController controller = Composed.Value;

            MadiPortRangeController range = Assert.Single(controller.MadiPortRangeControllers);
            var driver = Assert.IsType<FxLoopMadiPortRangeDriver>(range.MadiPortRangeDriver);
            Assert.Equal("FX Loop", driver.Name);
            Assert.Equal("FX", driver.ShortClassification);
            Assert.Equal(AssignerRegularity.PerEffectsLoop, driver.Regularity);
            Assert.Single(driver.PrimaryMadiPortDrivers);
            // Without the optional FX loop there is no fitted switch: the range counts as fitted once initialised.
            if (!global::Options.Options.HasOptionalFxLoop)
                Assert.True(driver.IsFitted);
        }

        [Fact]
        public void The_fitted_switch_sets_the_range_and_the_effects_loop_sub_host_connected()
        {
            GlobalFxLoopController controller = Composed.Value;
            MadiPortRangeDriver driver = controller.MadiPortRangeControllers[0].MadiPortRangeDriver;
            MethodInfo fittedChanged = typeof(GlobalFxLoopController).GetMethod("OnFxLoopCardFittedChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = manager.LocalHostProvider;
            if (formerProvider == null)
                manager.RegisterLocalHostProvider(new NodeLocalHost { LocalHost = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId)) });
            Domain subHost = SubHostLookup.Instance.GetSubHost(SubHostID.EffectsLoop);
            bool fittedBefore = driver.IsFitted, connectedBefore = subHost.IsConnected;
            try
            {
                fittedChanged.Invoke(controller, new object[] { this, BoolValueEventArgs.GetBoolValueEventArgs(false) });
                Assert.False(driver.IsFitted);
                Assert.False(subHost.IsConnected);

                fittedChanged.Invoke(controller, new object[] { this, BoolValueEventArgs.GetBoolValueEventArgs(true) });
                Assert.True(driver.IsFitted);
                Assert.True(subHost.IsConnected);
            }
            finally
            {
                driver.IsFitted = fittedBefore;
                subHost.IsConnected = connectedBefore;
                typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, formerProvider);
            }
        }
    }
}
