using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib.Composition;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The client services turn a client's subjects into domains through the converter that MEF
    /// composes with the program's registrars (here one for the channels of a host "Rack", as the
    /// audio server registers its own) and the node's domains.
    /// </summary>
    [Collection("Routing engine")]
    public class SubjectConversionTests
    {
        /// <summary>Channel subjects to the rack's inputs (sources) and outputs (destinations) by number.</summary>
        public sealed class ChannelConverters : IRegistersSubjectToDomainConverters
        {
            public void RegisterSourceConverters(ConverterRegistry<AssignerRegularity> registry)
            {
                registry.Register(new[] { AssignerRegularity.PerChan }, subject => Inputs.SubDomains.ElementAtOrDefault(subject.DisplayNumber - 1));
            }

            public void RegisterDestConverters(ConverterRegistry<AssignerRegularity> registry)
            {
                registry.Register(new[] { AssignerRegularity.PerChan }, subject => Outputs.SubDomains.ElementAtOrDefault(subject.DisplayNumber - 1));
            }
        }

        /// <summary>The session side of a service: its subjects converted by the composed converter.</summary>
        private sealed class ConvertingContext : ISessionContext
        {
            public IRoutingContext RoutingContext => null;

            public SeverityTraceSource Trace { get; } = new SeverityTraceSource("SubjectConversionTests");

            public Layers RoutingLayers => Layers.Application;

            public Domain ConvertSubjectToDomain(Subject subject) => Convert(subject);

            public void SendMessage(MsgEventArgs message) { }
        }

        private static readonly Io Inputs;
        private static readonly Io Outputs;
        private static readonly Component Line;
        private static readonly Component Speaker;
        private static readonly IServerBootstrapComponent Converter;

        static SubjectConversionTests()
        {
            var rack = new Host(new HostID(0x1830), "Rack");
            var slot = new Slot(new SubHost(rack, 1, "Local"), 1, "1");
            Inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            Outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            new Component(Inputs, 1, "Mic", Signals.Audio, 1);
            Line = new Component(Inputs, 2, "Line", Signals.Audio, 1);
            Speaker = new Component(Outputs, 1, "Speaker", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(rack);

            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(ConverterRegistry<>).Assembly), new TypeCatalog(typeof(ChannelConverters))));
            container.ComposeExportedValue(NetManager.Instance.Domains);
            Converter = container.GetExportedValues<IServerBootstrapComponent>().Single();
        }

        private static Domain Convert(Subject subject)
        {
            return (Domain)Converter.GetType().GetMethod("ConvertSubjectToDomain").Invoke(Converter, new object[] { subject });
        }

        private static RoutingSubject Channel(int number, IoStyle ioStyle, AssignerRegularity regularity = AssignerRegularity.PerChan)
        {
            return new RoutingSubject(regularity, number, RoutingPoint.Default, ioStyle);
        }

        [Fact]
        public void ASubjectConvertsThroughTheConverterRegisteredForItsRegularityAndStyle()
        {
            Assert.Same(Line, Convert(Channel(2, IoStyle.Source)));
            Assert.Same(Speaker, Convert(Channel(1, IoStyle.Destination)));
            Assert.Same(Speaker, Convert(new AddressedSubject(Speaker.Address.ToString())));
        }

        [Fact]
        public void ASubjectWithNoConverterOrNoStyleHasNoDomain()
        {
            Assert.Null(Convert(Channel(1, IoStyle.Source, AssignerRegularity.PerAux)));
            Assert.Null(Convert(Channel(1, IoStyle.None)));
        }

        [Fact]
        public void TheAutoRoutingMapperKeepsOnlySubjectsThatHaveADomain()
        {
            var mapper = new AutoRoutingSubjectsToDomainsMapper(new ConvertingContext());
            var aux = Channel(1, IoStyle.Source, AssignerRegularity.PerAux);

            var map = mapper.MapSubjectsToDomains(new SubjectCollection(new Subject[] { Channel(2, IoStyle.Source), aux }, IoStyle.Source, SubjectStyle.Selection));

            Assert.Equal(new Subject[] { Channel(2, IoStyle.Source) }, map.Subjects);
            Assert.Same(Line, map.GetDomain(Channel(2, IoStyle.Source)));
            Assert.Null(mapper.MapSubjectsToDomains(new SubjectCollection(new Subject[] { aux }, IoStyle.Source, SubjectStyle.Selection)));
        }
    }
}
