using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.BulkIO;
using PRIRORA.Tests.LocalIOGenericControl;
using Xunit;

namespace PRIRORA.Tests.MadiGenericControl
{
    /// <summary>
    /// The global MADI buffer cards controller composed as the program composes it (MEF satisfies its imports, the
    /// device environment and the imported controllers configurator, then initialises it), with the sync source
    /// availability that imports it. The controller is not constructed: its constructor makes the MADI I/O range
    /// over the audio engine's local MADI connectors; it holds what the constructor would (a range of four fresh
    /// connectors on BulkIO's test DSP card, the program's sub host lookup, BulkIO's device manager).
    /// </summary>
    [Collection("Routing engine")]
    public class MadiGenericControlTests
    {
        [Export(typeof(IConfiguresImportedControllers))]
        public sealed class TestConfigurer : IConfiguresImportedControllers
        {
            public static readonly List<MainDspCorePrimaryMadiPortDriver> Ports = new List<MainDspCorePrimaryMadiPortDriver>();

            public void ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports) => Ports.AddRange(ports);
        }

        /// <summary>The card's MADI range rate (its constructor's range reads the console's).</summary>
        internal static readonly TestSampleRateStatus CardRate = new TestSampleRateStatus();

        internal static readonly Lazy<CompositionContainer> Composed = new Lazy<CompositionContainer>(() =>
        {
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            try
            {
                var rate = CardRate;
                rate.Set(SampleRate.Rate48000);
                var range = (MadiIoRange)FormatterServices.GetUninitializedObject(typeof(MadiIoRange));
                Set(range, typeof(MadiIoRange), "sampleRateStatus", rate);
                Set(range, typeof(MadiIoRange), "madiConnectors", MadiConnector.CreateRange(Enumerable.Range(64, 4), Enumerable.Range(0, 4), Enumerable.Range(0, 4), rate, BulkIOFixture.DspCard, BulkIOFixture.DspCard));
                var controller = (GlobalMadiBufferCardsController)FormatterServices.GetUninitializedObject(typeof(GlobalMadiBufferCardsController));
                Set(controller, typeof(BulkIOFamilyController), "madiIoRange", range);
                Set(controller, typeof(BulkIOFamilyController), "subHostLookup", SubHostLookup.Instance);
                Set(controller, typeof(GlobalMadiBufferCardsController), "_deviceManager", BulkIOFixture.Devices);
                MethodInfo rateChanged = typeof(BulkIOFamilyController).GetMethod("HandleRangeSampleRateChanged", BindingFlags.NonPublic | BindingFlags.Instance);
                rate.SampleRateChanged += (sender, e) => rateChanged.Invoke(controller, new[] { sender, e });

                var container = new CompositionContainer(new TypeCatalog(
                    typeof(BulkIOFamilyController).GetNestedType("ImportedControllersConfigurator", BindingFlags.NonPublic),
                    typeof(TestConfigurer),
                    typeof(GlobalMadiBufferCardsController).Assembly.GetType("Madi.GenericControl.MadiSyncSourceAvailabilityProvider")));
                container.ComposeExportedValue<IEnvironment>(BulkIOFixture.Environment);
                container.ComposeParts(controller);
                return container;
            }
            finally
            {
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        });

        private static void Set(object target, Type type, string field, object value) =>
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        private static AssignableFunction Function(string name, MadiPortDriver port)
        {
            port.GetAssignerFunctionArguments(out AssignerRegularity regularity, out int regular, out int index);
            return ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(new FunctionId(port.BuildFunctionNamePrefix() + name, regularity, regular, index));
        }

        [Fact]
        public void Initialising_builds_a_card_controller_per_four_connectors_with_each_ports_functions()
        {
            var controller = Composed.Value.GetExportedValue<GlobalMadiBufferCardsController>();

            MadiPortRangeController card = Assert.Single(controller.MadiPortRangeControllers);
            Assert.Equal("A", card.MadiPortRangeDriver.Name);
            Assert.Equal(AssignerRegularity.PerMadiCard, card.MadiPortRangeDriver.Regularity);
            PrimaryMadiPortDriver[] ports = card.MadiPortRangeDriver.PrimaryMadiPortDrivers.ToArray();
            Assert.Equal(4, card.PrimaryMadiPortControllers.Length);
            // The primary ports numbered and named across the cards, and handed on to the imported configurers.
            Assert.Equal(new[] { 0, 1, 2, 3 }, ports.Select(port => port.IndexInRange));
            Assert.Equal(new[] { "1", "2", "3", "4" }, ports.Select(port => port.NameWithinRange));
            Assert.Equal(ports, TestConfigurer.Ports);

            Assert.NotNull(((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(new FunctionId(card.MadiPortRangeDriver.BuildFunctionNamePrefix() + "CardIsFitted", AssignerRegularity.PerMadiCard, 1, 0)));
            foreach (MadiPortDriver port in card.MadiPortRangeDriver.MadiPorts)
            {
                foreach (string name in new[] { "MadiPortSignalLock", "ActiveRedundantPort", "PortSampleRate", "PeripheralSampleRate", "PortRedundancyEnabledState" })
                    Assert.NotNull(Function(name, port));
            }
            // The device functions on the primary ports, which the device manager serves.
            Assert.NotNull(((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(new FunctionId("SetDevice", AssignerRegularity.PerMadiCard, 1, 1)));
            // Main and backup redundancy switches of each port pair on the card.
            var backup = Assert.IsType<BackupRedundancyEnabledStateFunction>(card.PrimaryMadiPortControllers[1].RedundancyEnabledStateFunction);
            Assert.Same(card.PrimaryMadiPortControllers[0].RedundancyEnabledStateFunction, backup.MainFunction);
        }

        [Fact]
        public void A_change_of_a_card_marks_the_shows_MADI_data_changed_once_read_until_reset()
        {
            var controller = Composed.Value.GetExportedValue<GlobalMadiBufferCardsController>();
            MadiPortRangeDriver card = controller.MadiPortRangeControllers[0].MadiPortRangeDriver;
            Assert.False(controller.DataChanged);

            card.Name = "Stage";
            try
            {
                Assert.False(controller.DataChanged);
                Assert.Equal("Stage", Assert.Single(controller.CurrentSnapshot).Name);
                Assert.True(controller.DataChanged);
                controller.ResetDataChanged();
                Assert.False(controller.DataChanged);
            }
            finally
            {
                card.Name = "A";
                Assert.Single(controller.CurrentSnapshot);
                controller.ResetDataChanged();
            }
        }

        [Fact]
        public void The_MADI_sync_sources_are_the_fitted_primary_ports_of_the_cards()
        {
            var availability = Assert.Single(Composed.Value.GetExportedValues<IProvidesSyncSourceAvailability>());
            var card = Composed.Value.GetExportedValue<GlobalMadiBufferCardsController>().MadiPortRangeControllers[0].MadiPortRangeDriver;

            Assert.Equal(SyncSource.Madi, availability.SyncSource);
            Assert.Empty(availability.ResourceAvailability.AvailableResources);
            card.IsFitted = true;
            try
            {
                Assert.Equal(new[] { 1, 2, 3, 4 }, availability.ResourceAvailability.AvailableResources);
            }
            finally
            {
                card.IsFitted = false;
            }
        }
    }
}
