/*
 * Gathers the DSP sources and destinations of one primary blacklight port by walking the MADI
 * connectors of its primary MADI port drivers in order, then capping the combined result at the
 * port's blacklight channel count. In live-family builds each connector contributes only as many
 * entries as the environment's current sample rate allows per MADI link; otherwise each
 * contributes all its routable inputs or outputs. Each property walks the connectors again on
 * every read, so results follow the current sample rate and options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Convenience for clients needing to traverse a BLPortDriver.DSPCore to find connections for a port.
    /// </summary>
    internal sealed class FunctionContext : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;
        private readonly PrimaryBlacklightPortDriver parentPort;

        public FunctionContext(PrimaryBlacklightPortDriver parentPort, IBlacklightEnvironment sampleRateReceiver)
        {
            PriroraAssert.Assert(parentPort != null);
            this.parentPort = parentPort;
            this.environment = sampleRateReceiver;
        }

        private static IEnumerable<T> CollectFromMadiConnectors<T>(
            PrimaryBlacklightPortDriver port, Func<MadiConnector, IEnumerable<T>> selector
        )
        {
            // ToArray runs the selector over all connectors at once; Take then caps the combined
            // sequence, so with two connectors yielding 64 entries each and a cap of 64, only the
            // first connector's 64 are returned.
            return port.MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(d => selector(d.MadiConnector))
                .ToArray()
                .Take(port.SampleRate.BlacklightConnectionChannelCount());
        }
        public IEnumerable<IDspSource> InsertTemplateAndPublishAssistant
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspSource>> selectionChangedHandler =
                    c =>
                        Options.Options.IsLiveFamily ?
                        this.TakeLiveInputs(c) :
                        c.AllRoutableInputs;

                IEnumerable<IDspSource> sources = CollectFromMadiConnectors(this.parentPort, selectionChangedHandler);
                PriroraAssert.Assert(sources != null);
                return sources;
            }
        }
        public IEnumerable<IDspDest> SelectClientAndPublishAssistant
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspDest>> selectionChangedHandler =
                    c =>
                        Options.Options.IsLiveFamily ?
                        this.TakeLiveOutputs(c) :
                        c.AllRoutableOutputs;

                IEnumerable<IDspDest> dests = CollectFromMadiConnectors(this.parentPort, selectionChangedHandler);
                PriroraAssert.Assert(dests != null);
                return dests;
            }
        }

        private SampleRate GetSampleRate()
        {
            // When no sample rate is known yet, GetValueOrDefault falls back to the enum's default
            // value, and that value sets the per-link cap.
            return this.environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        /// <summary>
        /// Collect observed audio sources on the provided madi port driver.
        /// </summary>
        /// <param name="madiPortDriver">Driver from which to pull observed ports.</param>
        /// <returns>Collection of observed audio sources.</returns>
        private IEnumerable<IDspSource> TakeLiveInputs(MadiConnector madiPortDriver)
        {
            // This per-link cap applies before the overall blacklight channel cap in
            // CollectFromMadiConnectors, so each connector can contribute at most one link's worth
            // of entries.
            return madiPortDriver.AllRoutableInputs.Take(this.GetSampleRate().MadiConnectionChannelCount());
        }

        private IEnumerable<IDspDest> TakeLiveOutputs(MadiConnector madiPortDriver)
        {
            return madiPortDriver.AllRoutableOutputs.Take(this.GetSampleRate().MadiConnectionChannelCount());
        }
    }
}
