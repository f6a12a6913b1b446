using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.Tests.BulkIO;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveDanteExpansionDualDomain
{
    [Collection("BulkIO")]
    public class LiveDanteExpansionDualDomainTests
    {
        /// <summary>The LDE virtual tie line count, which the audio server's LDE VTL count function exports.</summary>
        [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
        internal sealed class TieLineCount : IProvidesLiveDanteExpansionVirtualTieLineCount
        {
            public static ushort Value;
            public static event EventHandler Changed;

            public ushort Count => Value;

            public event EventHandler CountChanged
            {
                add { Changed += value; }
                remove { Changed -= value; }
            }

            public static void Set(ushort count)
            {
                Value = count;
                Changed?.Invoke(null, EventArgs.Empty);
            }
        }

        private sealed class HostSampleRate : SampleRateStatus
        {
            public HostSampleRate()
            {
                SampleRate = PRIRORA.NetworkTypes.SampleRate.Rate48000;
            }
        }

        /// <summary>This host's environment, which ConsoleIO exports in the program.</summary>
        [Export(typeof(ISpecifiesLocalHostEnvironment))]
        internal sealed class LocalHostEnvironment : ISpecifiesLocalHostEnvironment
        {
            public PRIRORA.SolraLor.HostID LocalHostId => PRIRORA.SolraLor.NetManager.Instance.LocalId;
            public SampleRateStatus SampleRateStatus { get; } = new HostSampleRate();
        }

        /// <summary>The MADI connectors the LDE is patched to and its Dante rate (48 kHz), which the audio engine registers.</summary>
        private sealed class ExpansionMadiResources : IProvidesDanteExpansionMadiResources
        {
            public IEnumerable<MadiConnector> GetMadiConnectors(int rangeIndex = 0) => BulkIOFixture.Connectors.Skip(4);
            public MadiIoRange MadiIoRange => null;
            public IControlsSrc SrcController => null;
            public SampleRateStatus GetDanteSampleRateStatus(int index) => new HostSampleRate();
        }

        /// <summary>The audio engine's registration of the LDE's MADI resources, once per process.</summary>
        internal static readonly Lazy<bool> MadiResources = new Lazy<bool>(() =>
        {
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new ExpansionMadiResources());
            return true;
        });

        /// <summary>
        /// The part composed as the program composes it: the LDE's static streams provider serves its
        /// classification, and the LDE command level's CONFigure prints the configuration the VTL count
        /// gives (64 dual-domain channels less the VTLs, above them) and sets the count, clamped to 64.
        /// </summary>
        [Fact]
        public void TheConfigurationFollowsTheVtlCountAndConfigureSetsIt()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            _ = MadiResources.Value;
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(LdeProtocols).Assembly),
                new TypeCatalog(typeof(TieLineCount), typeof(LocalHostEnvironment))));

            var provider = container.GetExportedValues<IProvidesStaticStreams>().Single();
            Assert.Same(PRIRORA.LiveDanteExpansion.Driver.LiveDanteExpansionDeviceClassification.Instance, provider.DeviceClassification);
            Singleton<Interp>.Instance.AddCmd(container.GetExportedValue<IDeviceCommand>().BuildCmd());

            var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "LiveDanteExpansion.CONFigure");
            Assert.Matches(@"TALBEREN LDE\s*\|64\s*\|0\s*\|", output);

            TieLineCount.Set(16);
            output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "LiveDanteExpansion.CONFigure");
            Assert.Matches(@"\|48\s*\|16\s*\|", output);

            output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "LiveDanteExpansion.CONFigure 70");
            Assert.Matches(@"\|0\s*\|0\s*\|", output);
        }
    }
}
