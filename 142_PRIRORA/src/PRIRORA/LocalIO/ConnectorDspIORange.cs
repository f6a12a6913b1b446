/*
 * Maps a MADI connector's routable DSP inputs and outputs onto the network components of an I/O
 * card host and registers each pair with the environment's DspIoRegistry. BindToIOCards may run
 * once; it stores the host, then fills the input map and then the output map, pairing entries by
 * position. The two public maps hand out copies, so callers cannot change the bound mapping
 * through them.
 */
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.IOCard;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.LocalIO {
    public class ConnectorDspIORange {
        private Dictionary<IDspSource, Component> inputComponentsByDspSource;
        private Dictionary<IDspDest, Component> outputComponentsByDspDest;
        private readonly IEnvironment environment;
        private readonly MadiConnector connector;
        private IHostsIOCards boundIOCardsHost;

        public ConnectorDspIORange(IEnvironment deviceEnvironment, MadiConnector madiConnector) {
            environment = deviceEnvironment;
            connector = madiConnector;
        }

        public IHostsIOCards BoundIOCardsHost {
            get { return boundIOCardsHost; }
            private set { boundIOCardsHost = value; }
        }

        public Dictionary<IDspSource, Component> InputComponentDomainsByDspSource {
            // Throws before BindToIOCards has run, because the field is still null.
            get { return new Dictionary<IDspSource, Component>(inputComponentsByDspSource); }
        }

        public Dictionary<IDspDest, Component> OutputComponentDomainsByDspDest {
            get { return new Dictionary<IDspDest, Component>(outputComponentsByDspDest); }
        }

        public void BindToIOCards(IHostsIOCards ioCardsHost) {
            PriroraAssert.Assert(ioCardsHost != null);

            // A second call throws even with the same host; the host is stored before binding, so
            // it stays set if binding fails.
            if (BoundIOCardsHost != null)
                throw new InvalidOperationException("I/O has already been bound");

            BoundIOCardsHost = ioCardsHost;

            BindInputs(BoundIOCardsHost);
            BindOutputs(BoundIOCardsHost);
        }

        private void BindInputs(IHostsIOCards ioCardsHost) {
            var routableInputs = connector.AllRoutableInputs;

            // Each input's components are flattened in order, so the nth routable input pairs with
            // the nth component overall; Zip drops any extras on either side.
            var components = ioCardsHost.AllInputs().SelectMany(io => (io.NetComponents));

            inputComponentsByDspSource = routableInputs.Zip(components, (input, component) => new { input, component }).
                                 ToDictionary(t => (IDspSource) t.input, t => t.component);

            var registry = environment.Services.Get<DspIoRegistry>();

            // Any stops at the first failed Register, so later pairs are not attempted; duplicate
            // keys would already have made ToDictionary throw.
            if (inputComponentsByDspSource.Any(pair => !registry.Sources.Register(pair.Key, pair.Value)))
                PriroraAssert.Assert(false, "Failed to register DSP I/O source");
        }

        private void BindOutputs(IHostsIOCards ioCardsHost) {
            var routableOutputs = connector.AllRoutableOutputs;

            var components = ioCardsHost.AllOutputs().SelectMany(io => (io.NetComponents));

            outputComponentsByDspDest = routableOutputs.Zip(components, (output, component) => new {output, component}).
                              ToDictionary(t => (IDspDest) t.output, t => t.component);

            var registry = environment.Services.Get<DspIoRegistry>();

            if (outputComponentsByDspDest.Any(pair => !registry.Dests.Register(pair.Key, pair.Value)))
                PriroraAssert.Assert(false, "Failed to register DSP I/O destination");
        }
    }
}
