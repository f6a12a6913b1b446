using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.ConsoleRouting
{
    /// <summary>
    /// The routed domain names' pieces that build on their own: the leg-labelled route names and the
    /// clearing of the name functions on the process-wide assigner.
    /// </summary>
    public class RoutedDomainNamesTests
    {
        private sealed class NamesTestAssigner : LocalAssigner
        {
            public NamesTestAssigner() : base(100, 100) { }
        }

        private sealed class Labeller : ILabelsFormat
        {
            public string[] ComponentLabels { get; set; }

            public string FormatLabel => null;

            public string[] ComponentFullLabels => ComponentLabels;
        }

        private sealed class Legs : IHasLegs
        {
            public int Count { get; set; }

            public ILabelsFormat FormatLabeller { get; set; }

            public int NumLegs() => Count;

            public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged { add { } remove { } }
        }

        private static int s_next;

        private static FunctionId NewId(string name)
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null) new NamesTestAssigner();
            }
            return new FunctionId(name + ".034." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
        }

        [Fact]
        public void RouteNameOfAStereoLegCarriesTheLegsLabel()
        {
            var stereo = new Legs { Count = 2, FormatLabeller = new Labeller { ComponentLabels = new[] { "L", "R" } } };

            Assert.Equal("R: Mic 1", stereo.GetFormatLabelledRouteNameString(2, "Mic 1"));
        }

        [Fact]
        public void RouteNameFallsBackToTheComponentNumberAndStaysBareOnOneLeg()
        {
            var unlabelled = new Legs { Count = 3, FormatLabeller = new Labeller { ComponentLabels = new[] { "L", "R" } } };
            var mono = new Legs { Count = 1, FormatLabeller = new Labeller { ComponentLabels = new[] { "M" } } };

            Assert.Equal("3: Mic 1", unlabelled.GetFormatLabelledRouteNameString(3, "Mic 1"));
            Assert.Equal("Mic 1", mono.GetFormatLabelledRouteNameString(1, "Mic 1"));
        }

        [Fact]
        public void ClearNamesBlanksTheNameFunctionsDisplays()
        {
            var names = new DomainNamesAssignerFunction(NewId("Input 1 Route Names"));
            var channelNames = new IoPhysicalDeviceNameAssignerFunction(NewId("Input 1 Route Channel Names"));
            names.SendToDisplays(new StringListValueEventArgs(new List<string> { "1: Mic 1" }));
            channelNames.SendToDisplays(new DomainNamesValueEventArgs(new[] { new DomainDisplayNames(null, null, "Vox") }));

            new[] { names }.ClearNames();
            new[] { channelNames }.ClearNames();

            Assert.Null(Assert.IsType<StringListValueEventArgs>(names.LastDisplayedValue).StringListValue);
            Assert.Null(Assert.IsType<DomainNamesValueEventArgs>(channelNames.LastDisplayedValue).DomainNames);
        }
    }
}
