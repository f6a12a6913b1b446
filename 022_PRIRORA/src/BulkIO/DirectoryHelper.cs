/*
 * Pushes device types held by a BlacklightDevicesStatus onto the matching BlacklightCard objects.
 * OrderDisk subscribes to the status change event and then replays every current entry, so cards
 * receive both the existing types and later changes. Each type goes through ApplyDeviceType, which
 * finds the card by index through the cardsProvider delegate and logs an error when no card
 * matches.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO
{
    class DirectoryHelper
    {
        readonly PRIRORA.BulkIO.BlacklightDevicesStatus status;
        readonly PluginHelper cardsProvider;

        /// <summary>
        /// The delegate is invoked on every lookup, so the card list is read again for each device
        /// type applied.
        /// </summary>
        public delegate IEnumerable<PRIRORA.BulkIO.BlacklightCard> PluginHelper();

        public DirectoryHelper(PRIRORA.BulkIO.BlacklightDevicesStatus status, PluginHelper cardsProvider)
        {
            this.status = status;
            this.cardsProvider = cardsProvider;
        }

        static readonly SeverityTraceSource trace = new SeverityTraceSource("BlacklightStatus", true);

        PRIRORA.BulkIO.BlacklightCard FindCard(int index)
        {
            // Linear search that returns the first card whose Index matches, or null when none
            // does.
            return cardsProvider().FirstOrDefault(card => card.Index == index);
        }

        public void OrderDisk()
        {
            // Subscribing before the replay means a change raised while replaying is still
            // delivered; each call to OrderDisk adds another subscription.
            status.DeviceTypeChanged += HandleDeviceTypeChanged;

            foreach (KeyValuePair<int, BlacklightDeviceType> entry in status.DeviceTypes)
                ApplyDeviceType(entry.Key, entry.Value);
        }

        void ApplyDeviceType(int index, BlacklightDeviceType deviceType)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Processing device type {0} on {1}", deviceType, index);

            PRIRORA.BulkIO.BlacklightCard blacklightCard = FindCard(index);

            if (blacklightCard == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Processing unknown Blacklight port {0}", index);
                return;
            }

            blacklightCard.DeviceType = deviceType;
        }

        void HandleDeviceTypeChanged(object sender, PRIRORA.BulkIO.BlacklightDeviceTypeEventArgs e)
        {
            ApplyDeviceType(e.Index, e.DeviceType);
        }
    }
}
