/*
 * Derives the highest-numbered routed Blacklight Bridge virtual tie line from a set of routed
 * addresses, for subclasses to expose as NumberOfHighestRoutedVtl. Subclasses get their routes
 * reporter through the protected property and can hook RoutesReporterRoutesChangedHandler to its
 * change events. Each change then leads to their own RefreshNumberOfHighestRoutedVtl override.
 * That override can pass the current addresses to
 * CalculateNumberOfHighestRoutedBlacklightBridgeVtl and raise NumberOfHighestRoutedVtlChanged. The
 * per-address number depends on the console sample rate and on the audio engine's remote MADI
 * connector list, both read fresh on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteBulkIO.Reporting
{
    public abstract class HighestRoutedBlacklightBridgeVtlNumberReporter
    {
        #region Constructors
        protected HighestRoutedBlacklightBridgeVtlNumberReporter(
            BlacklightBridgeVtlRoutesReporter blacklightBridgeVtlRoutesReporter)
        {
            m_blacklightBridgeVtlRoutesReporter = blacklightBridgeVtlRoutesReporter;
        }
        #endregion

        #region Events
        public event EventHandler NumberOfHighestRoutedVtlChanged;
        protected void OnNumberOfHighestRoutedVtlChanged()
        {
            NumberOfHighestRoutedVtlChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Properties
        public abstract ushort? NumberOfHighestRoutedVtl { get; protected set; }
        #endregion

        protected BlacklightBridgeVtlRoutesReporter BlacklightBridgeVtlRoutesReporter
        {
            get { return m_blacklightBridgeVtlRoutesReporter; }
        }

        /// <summary>
        /// An empty set gives null straight away; otherwise the result is null when no address
        /// yields a number.
        /// </summary>
        protected ushort? CalculateNumberOfHighestRoutedBlacklightBridgeVtl(HashSet<Address> addresses)
        {
            if (addresses.Count == 0)
            {
                return null;
            }

            // Max over nullable values returns null when the filtered sequence is empty, so a set
            // with no valid tie line gives null rather than throwing.
            ushort? vtlNumber = addresses
                .Select(GetTieLineNumber)
                .Where(vtl => vtl != null)
                .Max();

            return vtlNumber;
        }

        /// <summary>
        /// Returns null for addresses outside the virtual tie line sub-host, when no sample rate is
        /// known, or when the slot is not a remote MADI connector.
        /// </summary>
        private ushort? GetTieLineNumber(Address address)
        {
            if (address.SubHost != (int)SubHostIdExtensions.HcVirtualTieLinesSubHostID)
            {
                // Not a Blacklight Bridge VTL.
                return null;
            }

            if (ConsoleSampleRateStatus.Instance.SampleRate == null)
            {
                return null;
            }

            var SampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // The per-connector channel count scales the connector position into the tie line
            // numbering, so numbers change with the sample rate.
            ushort MadiChannelCount = SampleRate.MadiConnectionChannelCount();

            // Connector indices are shifted by one so they match address slots, which are compared
            // as one-based numbers.
            var madiPairAbsoluteNumbers = AudioEngineLib.AudioEngine.RemoteMadiConnectorIndices
                .Select(index => index + 1)
                .ToArray();
            // IndexOf gives -1 for a slot that is not a remote connector; no number is derived then.
            int madiPairAbsoluteNumber = Array.IndexOf(madiPairAbsoluteNumbers, address.Slot);
            if (madiPairAbsoluteNumber < 0)
            {
                return null;
            }

            // Equivalent to taking the position modulo 8, so connector positions 0 and 8 both give
            // 0.
            while (madiPairAbsoluteNumber >= 8)
            {
                // This makes the calculation work regardless of whether MADIA pair absolute numbers are the first 8
                // (for SampleRate=48k) or the 2nd 8 (SampleRate=96k).
                madiPairAbsoluteNumber -= 8;
            }

            // Example: if the channel count were 64, position 9 reduces to 1, and IO 5 gives 1 *
            // 64 + 5 = 69.
            int vtlNumber = madiPairAbsoluteNumber * MadiChannelCount + address.IO;

            // Values outside the ushort range are dropped instead of being truncated by the cast.
            if (vtlNumber < 0 || vtlNumber > UInt16.MaxValue)
            {
                return null;
            }

            return (ushort)vtlNumber;
        }

        /// <summary>
        /// Meant to be subscribed to the routes reporter so every route change triggers a subclass
        /// refresh.
        /// </summary>
        protected void RoutesReporterRoutesChangedHandler(object sender, EventArgs eventArgs)
        {
            RefreshNumberOfHighestRoutedVtl();
        }

        protected abstract void RefreshNumberOfHighestRoutedVtl();

        readonly BlacklightBridgeVtlRoutesReporter m_blacklightBridgeVtlRoutesReporter;
    }
}
