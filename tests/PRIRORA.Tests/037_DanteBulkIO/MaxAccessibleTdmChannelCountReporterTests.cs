using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.BulkIO;
using Xunit;

namespace PRIRORA.Tests.DanteBulkIO
{
    /// <summary>
    /// The accessible TDM channel count reporters: the primary TDM rate is that of BulkIO's fixture
    /// connectors (48 kHz); the Dante soft frame's rate counts once the SRC state has reached the hardware.
    /// </summary>
    public class MaxAccessibleTdmChannelCountReporterTests
    {
        private sealed class Src : IControlsSrc
        {
            public bool? LastInStateAppliedToHardware { get; private set; }

            public void ApplySrcInStateToHardware(bool srcInState)
            {
                LastInStateAppliedToHardware = srcInState;
                LastInStateAppliedToHardwareChanged?.Invoke(this, EventArgs.Empty);
            }

            public event EventHandler LastInStateAppliedToHardwareChanged;
        }

        private sealed class Resources : IProvidesDanteExpansionMadiResources, IProvidesBlacklightBridgeMadiResources
        {
            public readonly TestSampleRateStatus DanteRate = new TestSampleRateStatus();
            public MadiIoRange MadiIoRange => null;
            public IControlsSrc SrcController { get; } = new Src();
            public SampleRateStatus GetDanteSampleRateStatus(int index) => DanteRate;
            public IEnumerable<MadiConnector> GetMadiConnectors(int rangeIndex = 0) => BulkIOFixture.Connectors.Skip(5);
        }

        /// <summary>
        /// The LDE's reporter, composed as the program composes it, reports the MADI channel count at the
        /// higher of the two rates, and only while the SRC state is applied to the hardware.
        /// </summary>
        [Fact]
        public void TheLdeReporterCountsAtTheLimitingRate()
        {
            var resources = new Resources();
            resources.DanteRate.Set(SampleRate.Rate96000);
            var container = new CompositionContainer(new TypeCatalog(typeof(LdeMaximumAccessibleTdmChannelCountReporter)));
            container.ComposeExportedValue<IProvidesDanteExpansionMadiResources>(resources);
            var reporter = container.GetExportedValue<LdeMaximumAccessibleTdmChannelCountReporter>();
            var changes = 0;
            reporter.MaximumAccessibleTdmChannelsChanged += (s, e) => changes++;

            Assert.Equal(64, reporter.MaximumAccessibleTdmChannels);

            resources.SrcController.ApplySrcInStateToHardware(true);
            Assert.Equal(32, reporter.MaximumAccessibleTdmChannels);
            Assert.Equal(1, changes);

            resources.DanteRate.Set(SampleRate.Rate48000);
            Assert.Equal(64, reporter.MaximumAccessibleTdmChannels);
            Assert.Equal(2, changes);
        }

        /// <summary>An unknown soft-frame rate counts as 48 kHz once the SRC state is applied.</summary>
        [Fact]
        public void AnUnknownSoftFrameRateCountsAs48k()
        {
            var resources = new Resources();
            resources.SrcController.ApplySrcInStateToHardware(true);
            var container = new CompositionContainer(new TypeCatalog(typeof(LdeMaximumAccessibleTdmChannelCountReporter)));
            container.ComposeExportedValue<IProvidesDanteExpansionMadiResources>(resources);

            Assert.Equal(64, container.GetExportedValue<LdeMaximumAccessibleTdmChannelCountReporter>().MaximumAccessibleTdmChannels);
        }

        /// <summary>The bridge's reporter reports its fixed 256 channels whatever the rates.</summary>
        [Fact]
        public void TheBridgeReporterReportsAFixedCount()
        {
            var resources = new Resources();
            resources.DanteRate.Set(SampleRate.Rate96000);
            var reporter = new BlacklightBridgeMaximumAccessibleTdmChannelCountReporter(0, resources);
            resources.SrcController.ApplySrcInStateToHardware(true);

            Assert.Equal(256, reporter.MaximumAccessibleTdmChannels);
        }
    }
}
