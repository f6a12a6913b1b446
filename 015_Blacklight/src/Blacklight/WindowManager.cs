/*
 * Supplies the DSP sources and destinations to register for one primary Blacklight port driver.
 * The port's MADI connectors are walked in driver order, their routable channels are concatenated,
 * and the result is cut to the Blacklight stream's channel count. When Options.IsLiveFamily is
 * set, each connector first contributes only as many channels as one MADI connection carries at
 * the environment's current sample rate. Otherwise each connector contributes all of its routable
 * channels.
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
    internal sealed class WindowManager : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;

        private readonly PrimaryBlacklightPortDriver portDriver;

        public WindowManager(PrimaryBlacklightPortDriver portDriver, IBlacklightEnvironment environment)
        {
            PriroraAssert.Assert(portDriver != null);

            this.portDriver = portDriver;
            this.environment = environment;
        }

        private static IEnumerable<T> CollectChannels<T>(PrimaryBlacklightPortDriver portDriver, Func<MadiConnector, IEnumerable<T>> selector)
        {
            // ToArray runs the selector for every MADI port when the property is read, and Take
            // only trims that snapshot. The cap uses the port driver's own SampleRate, not the
            // environment's. For example, three connectors giving 64 channels each concatenate to
            // 192, and a 128-channel stream keeps only the first two connectors' channels.
            return portDriver.MadiOnBlacklight.PrimaryMadiPortDrivers
                .SelectMany(madiPort => selector(madiPort.MadiConnector))
                .ToArray()
                .Take((int)portDriver.SampleRate.BlacklightConnectionChannelCount());
        }

        public IEnumerable<IDspSource> ChangeMenuItemAndPublishLine
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspSource>> selector;
                if (!Options.Options.IsLiveFamily)
                {
                    selector = (MadiConnector connector) => connector.AllRoutableInputs;
                }
                else
                {
                    selector = this.TakeMadiInputs;
                }

                IEnumerable<IDspSource> sources = CollectChannels(this.portDriver, selector);
                PriroraAssert.Assert(sources != null);
                return sources;
            }
        }

        public IEnumerable<IDspDest> BuildMethodAndPublishLine
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspDest>> selector;
                if (!Options.Options.IsLiveFamily)
                {
                    selector = (MadiConnector connector) => connector.AllRoutableOutputs;
                }
                else
                {
                    selector = this.TakeMadiOutputs;
                }

                IEnumerable<IDspDest> dests = CollectChannels(this.portDriver, selector);
                PriroraAssert.Assert(dests != null);
                return dests;
            }
        }

        private SampleRate GetCurrentSampleRate()
        {
            // A null sample rate yields default(SampleRate) rather than failing.
            return this.environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        private IEnumerable<IDspSource> TakeMadiInputs(MadiConnector connector)
        {
            // Inputs beyond one MADI connection's channel count are dropped per connector before
            // the channels are concatenated.
            return connector.AllRoutableInputs.Take((int)this.GetCurrentSampleRate().MadiConnectionChannelCount());
        }

        private IEnumerable<IDspDest> TakeMadiOutputs(MadiConnector connector)
        {
            return connector.AllRoutableOutputs.Take((int)this.GetCurrentSampleRate().MadiConnectionChannelCount());
        }
    }
}
