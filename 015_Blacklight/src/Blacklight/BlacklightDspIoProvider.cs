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
    /// <summary>
    /// Provides a class which helps to drive the Blacklight.
    /// </summary>
    internal sealed class BlacklightDspIoProvider : DisposableObject
    {
        /// <summary>
        /// Stores the Blacklight IO environment object.
        /// </summary>
        readonly IBlacklightEnvironment environment;

        /// <summary>
        /// Stores the Blacklight port driver that this object is driving.
        /// </summary>
        readonly PrimaryBlacklightPortDriver portDriver;

        
        /// <summary>
        /// Initializes a new instance of the <see cref="BlacklightDspIoProvider" /> class.
        /// </summary>
        /// <param name="portDriver">The Blacklight port driver to be driven.</param>
        /// <param name="environment">The Blacklight environment which owns the card.</param>
        public BlacklightDspIoProvider(PrimaryBlacklightPortDriver portDriver, IBlacklightEnvironment environment)
        {
            PriroraAssert.Assert(portDriver != null);
            this.portDriver = portDriver;
            this.environment = environment;
        }


        /// <summary>
        /// Builds a list of objects of some type grouped by MADI port driver.
        /// </summary>
        /// <typeparam name="T">The type of the objects to be built a list of.</typeparam>
        /// <param name="blacklightPortDriver">The Blacklight port whose MADI port drivers are used.</param>
        /// <param name="selector">
        /// A method which takes the MADI connector of a MADI port driver and returns the objects of type <typeparamref name="T"/>.
        /// </param>
        static IEnumerable<T> BuildPerMadiConnector<T>(PrimaryBlacklightPortDriver blacklightPortDriver, Func<MadiConnector, IEnumerable<T>> selector)
        {
            // The result is materialised once so both the flattening and the channel cap below
            // work on a fixed snapshot of the connectors.
            var allItems = blacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(madiPortDriver => selector(madiPortDriver.MadiConnector)).ToArray();
            // The total across all connectors is capped at the Blacklight channel count for the
            // port's sample rate; items beyond it are dropped in connector order.
            return allItems.Take((int)blacklightPortDriver.SampleRate.BlacklightConnectionChannelCount());
        }

        /// <summary>
        /// Gets the DSP IO inputs which correspond to the detected Blacklight device inputs.
        /// </summary>
        public IEnumerable<IDspSource> DspSources
        {
            get
            {
                // Live family systems cap each connector at the MADI channel count before the
                // overall cap; other families pass every routable input through.
                var selector = Options.Options.IsLiveFamily
                                                 ? new Func<MadiConnector, IEnumerable<IDspSource>>(TakeRoutableInputs)
                                                 : connector => connector.AllRoutableInputs;

                var sources = BuildPerMadiConnector(portDriver, selector);

                PriroraAssert.Assert(sources != null);
                return sources;
            }
        }

        /// <summary>
        /// Gets the DSP IO outputs which correspond to the detected Blacklight device outputs.
        /// </summary>
        public IEnumerable<IDspDest> DspDests
        {
            get
            {
                // Same per-family rule as the inputs: Live trims each connector, others keep all
                // routable outputs.
                var selector = Options.Options.IsLiveFamily
                                                             ? new Func<MadiConnector, IEnumerable<IDspDest>>(TakeRoutableOutputs)
                                                             : connector => connector.AllRoutableOutputs;

                var dests = BuildPerMadiConnector(portDriver, selector);

                PriroraAssert.Assert(dests != null);
                return dests;
            }
        }

        /// <summary>
        /// Gets the sample rate which is being used by the DSP core.
        /// </summary>
        SampleRate GetSampleRate()
        {
            // A missing sample rate falls back to the default value instead of throwing.
            return environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        /// <summary>
        /// Gets the DSP IO inputs of a MADI connector, limited to the MADI channel count
        /// at the current sample rate.
        /// </summary>
        IEnumerable<IDspSource> TakeRoutableInputs(MadiConnector connector)
        {
            // The channel count is read when the sequence is enumerated, so callers see the rate
            // current at that moment.
            return connector.AllRoutableInputs.Take((int)GetSampleRate().MadiConnectionChannelCount());
        }

        /// <summary>
        /// Gets the DSP IO outputs of a MADI connector, limited to the MADI channel count
        /// at the current sample rate.
        /// </summary>
        IEnumerable<IDspDest> TakeRoutableOutputs(MadiConnector connector)
        {
            return connector.AllRoutableOutputs.Take((int)GetSampleRate().MadiConnectionChannelCount());
        }
    }
}
