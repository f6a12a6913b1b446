using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using System.Reflection;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.Tests.DanteRouting;
using PRIRORA.Tests.LiveDanteExpansionDualDomain;
using PRIRORA.Tests.LocalIOGenericControl;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The audio server's LDE virtual tie line count function, composed as the program composes it with the
    /// LDE part (137): its count ranges up to the maximum the LDE's reporter permits, a new count reaches the
    /// LDE's configuration provider, and the clamp 137's enforcer imports holds it at that maximum.
    /// </summary>
    [Collection("Routing engine")]
    public class LdeVirtualTieLineCountFunctionTests
    {
        private sealed class Part
        {
            public CompositionContainer Container;
            public IntRealGenericFunction Function;
            public uint Maximum;

            public ushort Count => ((IProvidesLiveDanteExpansionVirtualTieLineCount)Function).Count;
        }

        /// <summary>The function and the LDE part, composed once: the function registers with the process's assigner.</summary>
        private static readonly Lazy<Part> Composed = new Lazy<Part>(() =>
        {
            PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            _ = PRIRORA.Tests.BlacklightIIBridgeDualDomain.BlacklightIIBridgeDualDomainTests.SharedAssigner.Value;
            _ = LiveDanteExpansionDualDomainTests.MadiResources.Value;
            object viewerBefore = InternalIOBootstrapTests.ProgramSettings();
            try
            {
                var initComponent = AttributedModelServices.GetContractName(typeof(ILiveDanteExpansionInitComponent));
                var lde = new FilteredCatalog(new AssemblyCatalog(typeof(LdeProtocols).Assembly), d => d.ExportDefinitions.All(e => e.ContractName != initComponent));
                var container = new CompositionContainer(new AggregateCatalog(lde, new TypeCatalog(
                    Assembly.Load("LiveAudioServer").GetType("LiveAudioServer.DatabaseSetActivityQueue", true),
                    typeof(StreamingNodeBuilder), typeof(StreamingNodeBuilder).Assembly.GetType("PRIRORA.TempestDante.IODevice.Routing.StaticAudioStreamsProvider", true),
                    typeof(LiveDanteExpansionDualDomainTests.LocalHostEnvironment))));
                container.ComposeExportedValue(PRIRORA.Tests.RoutingEngine.RoutingFixture.Nodes);
                container.ComposeExportedValue<DanteRoutesReinitialiser>(ReinitialiserBed.Reinitialiser);
                var part = new Part
                {
                    Container = container,
                    Function = (IntRealGenericFunction)container.GetExportedValue<IProvidesLiveDanteExpansionVirtualTieLineCount>(),
                    Maximum = container.GetExportedValue<LdeMaxPermittedVtlsReporter>().MaximumVtls,
                };
                Assert.Same(part.Function, container.GetExportedValue<IClampsLiveDanteExpansionVirtualTieLineCount>());
                Assert.InRange(part.Maximum, 17u, 64u);
                return part;
            }
            finally
            {
                InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        });

        private static void WithPart(Action<Part> test) => test(Composed.Value);

        [Fact]
        public void A_count_above_the_ldes_permitted_maximum_is_held_at_it()
        {
            WithPart(part =>
            {
                part.Function.SetValue(new RealValueEventArgs(part.Maximum + 8));
                Assert.Equal(part.Maximum, part.Count);
            });
        }

        [Fact]
        public void A_new_count_reaches_the_ldes_configuration_provider()
        {
            WithPart(part =>
            {
                var provider = part.Container.GetExportedValue<object>("LiveDanteExpansion.DualDomain.ComponentOptionsDriveConverter");
                Func<ISpecifiesDualDomainDevice> configuration = () => (ISpecifiesDualDomainDevice)provider.GetType().GetProperty("CloseReference").GetValue(provider);

                part.Function.SetValue(new RealValueEventArgs(16));

                Assert.Equal(16, part.Count);
                Assert.Equal(48, configuration().DualDomainChannelsInputConfiguration.ChannelCount);
                Assert.Equal(16, configuration().DualDomainChannelsInputConfiguration.StartingChannelOffset);
            });
        }

        [Fact]
        public void The_clamp_holds_the_count_at_the_maximum_and_refuses_the_knob_until_released()
        {
            WithPart(part =>
            {
                var clamp = (IClampsLiveDanteExpansionVirtualTieLineCount)part.Function;
                var knob = part.Function.GenericAssignerFunction;
                part.Function.SetValue(new RealValueEventArgs(4));
                var changes = 0;
                ((IProvidesVirtualTieLineCount)part.Function).CountChanged += (sender, e) => changes++;

                Assert.True(clamp.SetClampToMax(true));
                Assert.False(clamp.SetClampToMax(true));
                Assert.Equal(part.Maximum, part.Count);
                Assert.Equal(1, changes);
                Assert.False(knob.SetInputValidity(InputValidity.InputInvalid, false));

                Assert.True(clamp.SetClampToMax(false));
                Assert.Equal(part.Maximum, part.Count);
                Assert.False(knob.SetInputValidity(InputValidity.InputValid, false));
            });
        }
    }
}
