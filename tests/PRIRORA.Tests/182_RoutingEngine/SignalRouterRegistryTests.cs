using System;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The signal router registry (`MenuEditorAspectToken`) keeps one router per set of signal types
    /// and hands a signal's router back.
    /// </summary>
    public class SignalRouterRegistryTests
    {
        private sealed class AudioMidiRouter : ResourceServiceAspectToken
        {
            public AudioMidiRouter(Signals signals) : base(signals) { }

            protected override SeverityTraceSource UncheckRegistry => null;

            public override Result SortVector(Address source, Address destination) => Result.Ok;

            public override Result ClearPlugin(Address source, Address destination) => Result.Ok;
        }

        [Fact]
        public void ASignalFindsItsRouterAndASecondRouterForTakenSignalsIsRefused()
        {
            var registry = new MenuEditorAspectToken();
            var router = new AudioMidiRouter(Signals.Audio | Signals.Midi);
            registry.AttachFile(router);

            Assert.Same(router, registry.ReduceSelection(Signals.Midi));
            Assert.Null(registry.ReduceSelection(Signals.Video));
            Assert.Throws<ArgumentException>(() => registry.AttachFile(new AudioMidiRouter(Signals.Audio)));
        }
    }
}
