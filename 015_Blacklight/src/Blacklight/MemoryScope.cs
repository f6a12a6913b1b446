/*
 * Gathers the DSP sources and destinations of one primary blacklight port driver so they can be
 * registered at its terminal. Both properties flatten the routable channels of each primary MADI
 * port on the blacklight, in port order. They keep only as many channels as the port driver's
 * sample rate allows for a blacklight connection. In the live family, each connector first
 * contributes only the MADI channel count for the environment's current sample rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace Blacklight
{
    internal sealed class MemoryScope : EphemeralObject
    {
        readonly IBlacklightEnvironment environment;
        readonly PrimaryBlacklightPortDriver portDriver;

        public MemoryScope(PrimaryBlacklightPortDriver portDriver, IBlacklightEnvironment environment)
        {
            PriroraAssert.Assert(portDriver != null);
            this.portDriver = portDriver;
            this.environment = environment;
        }

        /// <summary>
        /// ToArray runs the per-connector selector at call time. For example, if three connectors
        /// each yield 64 channels and the blacklight count is 128, only the first two connectors'
        /// channels are kept.
        /// </summary>
        static IEnumerable<T> TakeBlacklightChannels<T>(PrimaryBlacklightPortDriver portDriver,
            Func<MadiConnector, IEnumerable<T>> channelsOf) =>
            portDriver.MadiOnBlacklight.PrimaryMadiPortDrivers
                .SelectMany(p => channelsOf(p.MadiConnector))
                .ToArray()
                .Take(portDriver.SampleRate.BlacklightConnectionChannelCount());

        public IEnumerable<IDspSource> LoadStoreAndDisconnectNetwork
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspSource>> inputsOf;
                if (Options.Options.IsLiveFamily)
                    inputsOf = LiveInputs;
                else
                    inputsOf = connector => connector.AllRoutableInputs;

                var sources = TakeBlacklightChannels(portDriver, inputsOf);
                PriroraAssert.Assert(sources != null);
                return sources;
            }
        }

        public IEnumerable<IDspDest> ToggleStubAndDisconnectNetwork
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspDest>> outputsOf;
                if (Options.Options.IsLiveFamily)
                    outputsOf = LiveOutputs;
                else
                    outputsOf = connector => connector.AllRoutableOutputs;

                var dests = TakeBlacklightChannels(portDriver, outputsOf);
                PriroraAssert.Assert(dests != null);
                return dests;
            }
        }

        /// <summary>
        /// When no sample rate is reported, the default SampleRate value is used.
        /// </summary>
        SampleRate CurrentSampleRate() =>
            environment.SampleRateStatus.SampleRate.GetValueOrDefault();

        /// <summary>
        /// Limits each connector separately, before the overall blacklight limit is applied.
        /// </summary>
        IEnumerable<IDspSource> LiveInputs(MadiConnector connector) =>
            connector.AllRoutableInputs.Take(CurrentSampleRate().MadiConnectionChannelCount());

        IEnumerable<IDspDest> LiveOutputs(MadiConnector connector) =>
            connector.AllRoutableOutputs.Take(CurrentSampleRate().MadiConnectionChannelCount());
    }
}
