/*
 * Fans out one meter data packet to a single IP address across every MeterDataChannel. The
 * constructor builds one OptionsHelper per enum value, each sending to port 50002 plus that
 * channel's numeric value, so a channel valued 1 would go to port 50003. SortPlugin, UncheckAction
 * and ExitXmlFile each run the same call on every helper in enum value order. An unparsable
 * address makes IPAddress.Parse throw inside the constructor, and the exception reaches the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.Severity;

namespace MeterDataManager
{
    /// <summary>
    /// Holds one UDP forwarder per meter data channel for a single IP address.
    /// </summary>
    internal class GroupSerializer
    {
        private readonly string address;
        /// <summary>
        /// Filled once in the constructor and never changed, so closing leaves the closed helpers
        /// in place.
        /// </summary>
        private readonly List<OptionsHelper> forwarders = new List<OptionsHelper>();

        /// <summary>
        /// Constructs the UdpDataForwarder for a given IP address string.
        /// </summary>
        /// <param name="address">Target IP address.</param>
        public GroupSerializer(string address)
        {
            this.address = address;
            foreach (object dataChannel in Enum.GetValues(typeof(MeterDataChannel)))
            {
                forwarders.Add(new OptionsHelper(address, (MeterDataChannel)dataChannel));
            }
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("UdpDataForwarderList", true);
        public void SortPlugin(byte[] data)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Sending data to IP address {0}", address);
            forwarders.ForEach(forwarder => forwarder.SortPlugin(data));
        }

        public void UncheckAction()
        {
            forwarders.ForEach(CloseForwarder);
        }

        public void ExitXmlFile()
        {
            forwarders.ForEach(ShowForwarder);
        }

        public override string ToString()
        {
            return string.Format("IPaddr: {0} ", address);
        }

        private static void CloseForwarder(OptionsHelper forwarder)
        {
            forwarder.UncheckAction();
        }

        private static void ShowForwarder(OptionsHelper forwarder)
        {
            forwarder.ExitXmlFile();
        }
    }
}
