/*
 * Lists the DSP sources and destinations carried over a primary Blacklight port's connection. They
 * are taken from the MADI connectors of its primary MADI ports, in that order. Both properties
 * flatten the per-connector channels and keep only as many as the port's sample rate allows for
 * one Blacklight connection. In the live family, each connector first contributes only as many
 * channels as the environment's sample rate allows for one MADI connection. Otherwise all of its
 * routable channels are offered.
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
    internal sealed class SymbolEventArgs : DisposableObject
    {
        private readonly IBlacklightEnvironment environment;
        private readonly PrimaryBlacklightPortDriver portDriver;

        public SymbolEventArgs(PrimaryBlacklightPortDriver portDriver, IBlacklightEnvironment environment)
        {
            // The port driver is required. The environment is stored unchecked and is read only on
            // the live-family path.
            PriroraAssert.Assert(portDriver != null);
            this.portDriver = portDriver;
            this.environment = environment;
        }

        /// <summary>
        /// ToArray builds every connector's channels before Take trims the result. For example, two
        /// connectors of 10 channels each with a limit of 12 give all 10 from the first connector
        /// plus 2 from the second.
        /// </summary>
        private static IEnumerable<T> TakeConnectionChannels<T>(
            PrimaryBlacklightPortDriver blacklightPortDriver, Func<MadiConnector, IEnumerable<T>> selectChannels) =>
            blacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(primaryPort => selectChannels(primaryPort.MadiConnector))
                .ToArray().Take((int)blacklightPortDriver.SampleRate.BlacklightConnectionChannelCount());

        public IEnumerable<IDspSource> AttachToolboxAndFindStore
        {
            get
            {
                // The cast gives the conditional a single delegate type covering both the method
                // group and the lambda.
                Func<MadiConnector, IEnumerable<IDspSource>> selectInputs = Options.Options.IsLiveFamily
                    ? (Func<MadiConnector, IEnumerable<IDspSource>>)TakeMadiInputs
                    : connector => connector.AllRoutableInputs;
                IEnumerable<IDspSource> inputs = TakeConnectionChannels(portDriver, selectInputs);
                PriroraAssert.Assert(inputs != null);
                return inputs;
            }
        }

        public IEnumerable<IDspDest> FormatTreeNodeAndFindStore
        {
            get
            {
                Func<MadiConnector, IEnumerable<IDspDest>> selectOutputs = Options.Options.IsLiveFamily
                    ? (Func<MadiConnector, IEnumerable<IDspDest>>)TakeMadiOutputs
                    : connector => connector.AllRoutableOutputs;
                IEnumerable<IDspDest> outputs = TakeConnectionChannels(portDriver, selectOutputs);
                PriroraAssert.Assert(outputs != null);
                return outputs;
            }
        }

        private SampleRate GetSampleRate()
        {
            // A missing sample rate becomes the default SampleRate value, which then sets the
            // per-connector limit.
            return environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        private IEnumerable<IDspSource> TakeMadiInputs(MadiConnector madiConnector)
        {
            return madiConnector.AllRoutableInputs.Take((int)GetSampleRate().MadiConnectionChannelCount());
        }

        private IEnumerable<IDspDest> TakeMadiOutputs(MadiConnector madiConnector)
        {
            return madiConnector.AllRoutableOutputs.Take((int)GetSampleRate().MadiConnectionChannelCount());
        }
    }
}
