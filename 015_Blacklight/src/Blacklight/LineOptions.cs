/*
 * Connects a blacklight device's MADI connectors to consecutive blocks of TDM slots sized by the
 * sample rate's per-link channel count, uses only as many links as the blacklight channel count
 * needs, and disconnects the remaining connectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Helper for configuring connection from BL device to network.
    /// Handles TDM configuration.
    /// </summary>
    internal class LineOptions : MemoryTable
    {
        #region Fields
        /// <summary>Number of MADI links for connection to BL device.</summary>
        private readonly int madiLinkCount;

        /// <summary>Number of BL streams per MADI link.</summary>
        private readonly ushort streamsPerMadiLink;
        #endregion

        #region Construction
        public LineOptions(SampleRate sampleRate)
        {
            this.streamsPerMadiLink = sampleRate.MadiConnectionChannelCount();
            // Integer division drops any remainder: with a blacklight count of 128 and 64 streams
            // per link, two links are used.
            this.madiLinkCount = sampleRate.BlacklightConnectionChannelCount() / this.streamsPerMadiLink;
        }
        #endregion

        #region IBlacklightPortDriverTdmConfiguration Members
        /// <inheritdoc/>
        public override void UncheckControlAndPublishAssistant(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null);

            var blacklightMadiPortDrivers = madiConnectors.ToArray();
            // Needs at least one connector, since First throws on an empty sequence; numbering
            // starts at the first connector's Index times streams per link, so index 2 with 64
            // streams uses slot 128, then 192 for the next.
            int n = blacklightMadiPortDrivers.First().Index * this.streamsPerMadiLink;
            foreach (MadiConnector driver in blacklightMadiPortDrivers.Take(this.madiLinkCount))
            {
                driver.ConfigureConnectionsToTdmSlots(this.streamsPerMadiLink, n);
                n += this.streamsPerMadiLink;
            }

            foreach (MadiConnector driver in blacklightMadiPortDrivers.Skip(this.madiLinkCount))
            {
                driver.DisconnectFromTdmSlots();
            }
        }
        #endregion
    }
}
