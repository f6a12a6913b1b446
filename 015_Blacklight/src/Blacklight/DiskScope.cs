/*
 * Collects the routable DSP sources and destinations of a primary Blacklight port's MADI
 * connectors, capped at the port's Blacklight channel count. Each property picks a per-connector
 * selector and passes it to CollectChannels. CollectChannels flattens the selector's results
 * across the port's primary MADI port drivers and truncates them. In the live family each
 * connector contributes only as many channels as one MADI connection holds at the current sample
 * rate; otherwise all of its routable inputs or outputs are taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal sealed class DiskScope : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;
        private readonly PrimaryBlacklightPortDriver port;
        public DiskScope(PrimaryBlacklightPortDriver port, IBlacklightEnvironment environment)
        {
            PriroraAssert.Assert(port != null);
            this.port = port;
            this.environment = environment;
        }

        private static IEnumerable<T> CollectChannels<T>(PrimaryBlacklightPortDriver port, Func<MadiConnector, IEnumerable<T>> selector)
        {
            var queryResult = port.MadiOnBlacklight.PrimaryMadiPortDrivers
                        .SelectMany(madiPort => selector(madiPort.MadiConnector));
            // ToArray runs the selector over every connector at once, so the result is a snapshot
            // rather than a query that is re-run on later enumeration. Take then keeps at most the
            // Blacklight connection channel count for the port's own sample rate.
            return queryResult.ToArray()
                              .Take((int)port.SampleRate.BlacklightConnectionChannelCount());
        }

        public IEnumerable<IDspSource> GenerateDockingPaneAndReplacePage
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspSource>> selector;
                if (!Options.Options.IsLiveFamily)
                {
                    selector = connector => connector.AllRoutableInputs;
                }
                else
                {
                    selector = TakeMadiInputs;
                }
                IEnumerable<IDspSource> channels = CollectChannels(port, selector);
                PriroraAssert.Assert(channels != null);
                return channels;
            }
        }
        
        public IEnumerable<IDspDest> IncreaseDeviceAndReplacePage
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspDest>> selector;
                if (!Options.Options.IsLiveFamily)
                {
                    selector = connector => connector.AllRoutableOutputs;
                }
                else
                {
                    selector = TakeMadiOutputs;
                }
                IEnumerable<IDspDest> channels = CollectChannels(port, selector);
                PriroraAssert.Assert(channels != null);
                return channels;
            }
        }

        /// <summary>
        /// This reads the environment's current sample rate, not the port's. When the environment
        /// has no sample rate, GetValueOrDefault yields the enum's default value.
        /// </summary>
        private SampleRate GetCurrentSampleRate()
        {
            return environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        private IEnumerable<IDspSource> TakeMadiInputs(MadiConnector connector)
        {
            return connector.AllRoutableInputs.Take((int)GetCurrentSampleRate().MadiConnectionChannelCount());
        }

        private IEnumerable<IDspDest> TakeMadiOutputs(MadiConnector connector)
        {
            return connector.AllRoutableOutputs.Take((int)GetCurrentSampleRate().MadiConnectionChannelCount());
        }
    }
}
