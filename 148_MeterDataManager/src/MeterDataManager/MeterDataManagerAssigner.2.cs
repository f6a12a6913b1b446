/*
 * Routes two assigned values into the meter data forwarder. A changed destination list becomes the
 * set of endpoints the forwarder sends meter data to, and a changed source address list sets where
 * each DSP listener accepts meter data from. Each time the assigner connection reports connected,
 * both local value names are bound again to their named feeds, requesting updates on change.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace MeterDataManager
{
    /// <summary>
    /// Manages assigner interface, configuration of MeterDataListener/Forwarder.
    /// </summary>
    public class MeterDataManagerAssigner : ConnectedAssigner
    {
        #region Private Constants

        /// <summary>
        /// Name of assigned meter data destination address list.
        /// </summary>
        private const string MeterDestinationsListName = "MeterDestinationsList";

        /// <summary>
        /// Name of assigned dsp source address list.
        /// </summary>
        private const string MeterSourceIpAddressName = "MeterSourceIpAddress";

        #endregion Private Constants

        #region Private Fields

        /// <summary>
        /// Trace source for meter data gateway assigner interface.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MeterDataManagerAssigner", true);

        /// <summary>
        /// Reference to meter data forwarder.
        /// </summary>
        private readonly MeterDataForwarder forwarder;

        #endregion Private
 
        #region Private methods

        /// <summary>
        /// Delegate for assigned input value MeterDestinationsList
        /// </summary>
        private void OnMeterDestinationsListChanged(object sender, ValueEventArgs args)
        {
            // Values of any other event type are dropped here without a log entry, unlike the
            // source address handler.
            StringListValueEventArgs value = args as StringListValueEventArgs;

            if (value == null)
            {
                return;
            }

            // A null list is passed through as given; SetNewForwardEndpointList returns early on
            // null, so the current endpoints stay. Otherwise it adds new "address:port" entries
            // and removes entries that are no longer listed.
            forwarder.SetNewForwardEndpointList(value.StringListValue);
        }

        /// <summary>
        /// Delegate for assigned input value MeterSourceIpAddress
        /// </summary>
        /// <param name="args">New value</param>
        private void OnMeterSourceIpAddressChanged(object sender, ValueEventArgs args)
        {
            StringListValueEventArgs meterSourceIpAddress = args as StringListValueEventArgs;
            if (meterSourceIpAddress == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Received invalid value for meter source IP address. {0}.",
                    args);
            }
            else if (meterSourceIpAddress.StringListValue == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Received null list of meter source IP addresses.");
            }
            else
            {
                // The list length must match the redundancy option: two entries (primary first,
                // backup second) when redundant DSP networks are supported, else one. A list of
                // any other length is logged and ignored by the forwarder.
                forwarder.SetNewMeterSourceIpAddresses(meterSourceIpAddress.StringListValue);
            }
        }

        private static void OnConnectionChanged(object sender, PRIRORA.AssignerLib.AssignerClient.ConnectionChangedEventArgs args)
        {
            // Assignments are requested again on every transition to connected, not only on the
            // first connection.
            if (args.Connected)
            {
                AssignNames();
            }
        }

        private static void AssignNames()
        {
            // Binds the local destinations name to the "MeterDestinationsFeed" source as an
            // accepting, non-controlling input.
            Assigner.TheAssigner.AssignByName(MeterDestinationsListName,
                                              AssignerRegularity.OnChange, 0,
                                              AssignerControlLocation.NotControlling,
                                              "MeterDestinationsFeed",
                                              AssignerRegularity.OnChange, 0,
                                              AssignerFunctionLocation.Accepting);
            // Binds the local source address name to "ActiveDspIpAddress" with the same on-change
            // settings.
            Assigner.TheAssigner.AssignByName(MeterSourceIpAddressName,
                                              AssignerRegularity.OnChange, 0,
                                              AssignerControlLocation.NotControlling,
                                              "ActiveDspIpAddress",
                                              AssignerRegularity.OnChange, 0,
                                              AssignerFunctionLocation.Accepting);
        }

        #endregion Private methods
    }
}
