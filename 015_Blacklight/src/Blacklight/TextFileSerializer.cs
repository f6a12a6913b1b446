/*
 * Picks which DSP sources and destinations of a Blacklight port's primary MADI ports belong to the
 * Blacklight connection. Both properties flatten the per-port channel lists in port order and keep
 * the first BlacklightConnectionChannelCount entries. For the live family, each port is first cut
 * to its MADI connection channel count; otherwise all its routable channels are used.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;
using PRIRORA.DspIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    /// <summary>
    /// Queries the DSP sources and destinations of the MADI ports of a Blacklight port.
    /// </summary>
    sealed class TextFileSerializer:DisposableObject
    {
        public TextFileSerializer(PrimaryBlacklightPortDriver portDriver,
            IBlacklightEnvironment environment)
        {
            PriroraAssert.Assert(portDriver != null);

            PortDriver = portDriver;
            _environment = environment;
        }

        static IEnumerable<t> TakeBlacklightChannels<t>
            (PrimaryBlacklightPortDriver portDriver, Func<MadiConnector,IEnumerable<t>> selector)
        {
            // ToArray runs the selector on every port before Take trims the result; for example,
            // ports of 64 channels with a Blacklight count of 128 keep only the first two ports'
            // channels.
            var enumerable = portDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(d => selector(d.MadiConnector)
                ).ToArray().Take((int)portDriver.SampleRate.BlacklightConnectionChannelCount());
            return enumerable;
        }

        public IEnumerable<IDspSource> SplitContextAndJoinDirectory
        {
            get
            {
                // The Blacklight cap here uses the port driver's sample rate, while the per-port
                // MADI cap comes from the environment's sample rate status.
                var sources = TakeBlacklightChannels(PortDriver,
                    Options.Options.IsLiveFamily
                        ? (Func<MadiConnector, IEnumerable<IDspSource>>)TakeMadiInputs
                        : c => c.AllRoutableInputs);
                PriroraAssert.Assert(sources != null);
                return sources;
            }
        }
        public IEnumerable<IDspDest> DisablePackageAndJoinDirectory
        {
            get
            {
                var dests = TakeBlacklightChannels(PortDriver,
                    Options.Options.IsLiveFamily
                        ? (Func<MadiConnector, IEnumerable<IDspDest>>)TakeMadiOutputs
                        : c => c.AllRoutableOutputs);
                PriroraAssert.Assert(dests != null);
                return dests;
            }
        }

        /// <summary>
        /// Gets a sample rate suitable for determining the MADI channel count of a port.
        /// </summary>
        /// <returns>
        /// The sample rate.
        /// </returns>
        SampleRate GetSampleRate()
        {
            // When no sample rate is reported, the default SampleRate value is used.
            return _environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        IEnumerable<IDspSource> TakeMadiInputs(MadiConnector connector)
        {
            // Take returns fewer items if the connector has fewer inputs than the channel count.
            return connector.AllRoutableInputs.Take
                ((int)GetSampleRate().MadiConnectionChannelCount());
        }
        IEnumerable<IDspDest> TakeMadiOutputs(MadiConnector connector)
        {
            return connector.AllRoutableOutputs.Take
                ((int)GetSampleRate().MadiConnectionChannelCount());
        }
        readonly IBlacklightEnvironment _environment;
        readonly PrimaryBlacklightPortDriver PortDriver;
    }

}
