/*
 * Builds the DSP source and destination lists for one primary Blacklight port. Each property picks
 * a per-connector selector according to the product family and hands it to a shared helper. The
 * helper concatenates the selector's output over the port's primary MADI drivers and cuts the
 * result to length. The environment is read only for the live-family per-connector limit, and only
 * while a property is being evaluated.
 */
namespace Blacklight
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using PRIRORA.DspIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents an DSP IO to Blacklight cards network layout.
    /// </summary>
    /// <remarks>
    /// The layout holds at most as many connections as the Blacklight channel count of the port's sample rate.
    /// In the live family, each MADI connector contributes only as many connections as the current MADI channel count.
    /// </remarks>
    internal sealed class NetworkLayout : DisposableObject
    {
        private readonly IBlacklightEnvironment m_localBlacklightEnvironment;
        private readonly PrimaryBlacklightPortDriver m_localMainPort;

        public NetworkLayout(PrimaryBlacklightPortDriver localMainPort, IBlacklightEnvironment localBlacklightEnvironment)
        {
            PriroraAssert.Assert(localMainPort != null);
            m_localMainPort = localMainPort;
            m_localBlacklightEnvironment = localBlacklightEnvironment;
        }

        private static IEnumerable<TObject> AttachConditionAndExtractControl<TObject>(PrimaryBlacklightPortDriver localMainPort, Func<MadiConnector, IEnumerable<TObject>> formatAction)
        {
            // Concatenates the results in MADI driver order, materialises them to an array, then
            // takes the first Blacklight-channel-count items. For example, three connectors with
            // 64 items each and a channel count of 128 keep the items of the first two connectors.
            // Because of ToArray, the selector runs for every connector, including those cut off.
            return
                localMainPort.MadiOnBlacklight.PrimaryMadiPortDrivers.SelectMany(
                    manager => formatAction(manager.MadiConnector)).ToArray().Take(
                        (int)localMainPort.SampleRate.BlacklightConnectionChannelCount());
        }

        /// <summary>
        /// Returns the DSP source objects required for the DSP audio IO for Blacklight in use
        /// </summary>
        public IEnumerable<IDspSource> FormatActionAndExtractControl
        {
            get
            {
                // In the live family, each connector is limited by InsertClientAndExtractControl.
                // Other families take all of a connector's routable inputs.
                var formatAction = Options.Options.IsLiveFamily
                                      ? new Func<MadiConnector, IEnumerable<IDspSource>>(InsertClientAndExtractControl)
                                      : clientConnector => clientConnector.AllRoutableInputs;

                var dspSources = AttachConditionAndExtractControl(m_localMainPort, formatAction);
                PriroraAssert.Assert(dspSources != null);

                return dspSources;
            }
        }

        public IEnumerable<IDspDest> BuildDriveAndExtractControl
        {
            get
            {
                var formatAction = Options.Options.IsLiveFamily
                                       ? new Func<MadiConnector, IEnumerable<IDspDest>>(SplitTreeNodeAndExtractControl)
                                       : tsClientConnector => tsClientConnector.AllRoutableOutputs;

                var dspDestinations = AttachConditionAndExtractControl(m_localMainPort, formatAction);
                PriroraAssert.Assert(dspDestinations != null);

                return dspDestinations;
            }
        }

        private SampleRate SearchDomainAndExtractControl()
        {
            // When the status reports no sample rate, the default SampleRate value supplies the
            // channel count.
            return m_localBlacklightEnvironment.SampleRateStatus.SampleRate ?? default(SampleRate);
        }

        private IEnumerable<IDspSource> InsertClientAndExtractControl(MadiConnector clientConnector)
        {
            // This limit uses the environment's current sample rate, which may differ from the
            // port's own SampleRate that sets the helper's overall limit.
            return clientConnector.AllRoutableInputs.Take(
                (int)SearchDomainAndExtractControl().MadiConnectionChannelCount());
        }

        private IEnumerable<IDspDest> SplitTreeNodeAndExtractControl(MadiConnector tsClientConnector)
        {
            return tsClientConnector.AllRoutableOutputs.Take(
                (int)SearchDomainAndExtractControl().MadiConnectionChannelCount());
        }
    }
}
