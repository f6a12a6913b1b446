/*
 * Collects, for one primary Blacklight port, the DSP sources and destinations to register, in the
 * order of its primary MADI port drivers. Both public properties pass a per-connector selector to
 * one shared helper, which joins each connector's endpoints and caps the result at the Blacklight
 * connection channel count of the port's sample rate. Outside the live family every routable
 * endpoint of a connector is offered. In the live family each connector is first cut to the MADI
 * connection channel count of the environment's current sample rate.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal sealed class BitmapAttribute : DisposableObject
    {
        public BitmapAttribute(PrimaryBlacklightPortDriver blacklightPortDriver, IBlacklightEnvironment environment)
        {
            PriroraAssert.Assert(blacklightPortDriver != null);

            _blacklightPortDriver = blacklightPortDriver;
            _environment = environment;
        }

        /// <summary>
        /// Endpoints are joined connector by connector and materialized with ToArray, so every
        /// selector runs when a property is read and only the final Take stays deferred. For
        /// instance, if each connector yields 64 items and the cap is 128, only the first two
        /// connectors contribute. The cap uses primaryPort.SampleRate, while the live-family
        /// selectors use the environment's sample rate.
        /// </summary>
        private static IEnumerable<T> ResolveFunctionAndReplaceBuilder<T>(PrimaryBlacklightPortDriver primaryPort, System.Func<MadiConnector, IEnumerable<T>> function)
        {
            return (from primaryMadiPort in primaryPort.MadiOnBlacklight.PrimaryMadiPortDrivers
                    let connector = primaryMadiPort.MadiConnector
                    from item in function(connector)
                    select item).ToArray().Take((int)primaryPort.SampleRate.BlacklightConnectionChannelCount());
        }

        public IEnumerable<IDspSource> DisconnectFormAndReplaceBuilder
        {
            get
            {
                System.Func<MadiConnector, IEnumerable<IDspSource>> function;

                // Only the family flag decides the selector, and the destinations property below
                // repeats the same choice.
                if (!Options.Options.IsLiveFamily)
                {
                    function = madiConnector => madiConnector.AllRoutableInputs;
                }
                else
                {
                    function = ConnectOptionsAndReplaceBuilder;
                }

                var disconnectFormAndReplaceBuilder = ResolveFunctionAndReplaceBuilder(_blacklightPortDriver,
                    function);

                PriroraAssert.Assert(disconnectFormAndReplaceBuilder != null);

                return disconnectFormAndReplaceBuilder;
            }
        }

        public IEnumerable<IDspDest> EditPaneAndReplaceBuilder
        {
            get
            {
                System.Func<MadiConnector, IEnumerable<IDspDest>> function;

                if (!Options.Options.IsLiveFamily)
                {
                    function = madiConnector => madiConnector.AllRoutableOutputs;
                }
                else
                {
                    function = TestBitmapAndReplaceBuilder;
                }

                var editPaneAndReplaceBuilder = ResolveFunctionAndReplaceBuilder(_blacklightPortDriver, function);

                PriroraAssert.Assert(editPaneAndReplaceBuilder != null);

                return editPaneAndReplaceBuilder;
            }
        }

        private SampleRate CopyActionAndReplaceBuilder()
        {
            // With no sample rate reported, GetValueOrDefault yields the enum's default value, and
            // that value's MADI channel count sets the per-connector limit.
            return _environment.SampleRateStatus.SampleRate.GetValueOrDefault();
        }

        /// <summary>
        /// Uses as many inputs as a MADI connection carries at the current sample rate.
        /// </summary>
        /// <param name="madiConnector">
        /// A connector to fetch the inputs from.
        /// </param>
        /// <returns>
        /// An enumeration of DSP source endpoints
        /// </returns>
        private IEnumerable<IDspSource> ConnectOptionsAndReplaceBuilder(MadiConnector madiConnector)
        {
            return madiConnector.AllRoutableInputs.Take(CopyActionAndReplaceBuilder().MadiConnectionChannelCount());
        }

        /// <summary>
        /// Uses as many outputs as a MADI connection carries at the current sample rate.
        /// </summary>
        /// <param name="madiConnector">
        /// A connector to fetch the outputs from.
        /// </param>
        /// <returns>
        /// An enumeration of DSP dest endpoints.
        /// </returns>
        private IEnumerable<IDspDest> TestBitmapAndReplaceBuilder(MadiConnector madiConnector)
        {
            return madiConnector.AllRoutableOutputs.Take(CopyActionAndReplaceBuilder().MadiConnectionChannelCount());
        }

        private readonly PrimaryBlacklightPortDriver _blacklightPortDriver;
        private readonly IBlacklightEnvironment _environment;
    }
}
