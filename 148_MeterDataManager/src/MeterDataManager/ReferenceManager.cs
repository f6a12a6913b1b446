/*
 * Holds one DomainQueue per MeterDataChannel value for a single destination address. Each packet,
 * close request and status print is passed on to all of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.MeterDataReceiverLib;

namespace MeterDataManager
{
    internal class ReferenceManager
    {
        private readonly string address;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UdpDataForwarderList", true);
        private readonly List<DomainQueue> forwarders = new List<DomainQueue>();

        public ReferenceManager(string address)
        {
            this.address = address;
            // Creates one socket per enum value, each on base port plus that value. With three
            // values, an address gets three ports.
            foreach (object channel in Enum.GetValues(typeof(MeterDataChannel)))
            {
                forwarders.Add(new DomainQueue(address, (MeterDataChannel) channel));
            }
        }

        public void RebuildStore(byte[] data)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                                                       "Sending data to IP address {0}", address);
            // Traces once per packet per address at Information level before fanning out the send.
            forwarders.ForEach(forwarder => forwarder.RebuildStore(data));
        }

        public void AttachAssistant()
        {
            forwarders.ForEach(forwarder => forwarder.AttachAssistant());
        }

        public void DisconnectServer()
        {
            forwarders.ForEach(forwarder => forwarder.DisconnectServer());
        }

        public override string ToString()
        {
            return $"IPaddr: {address} ";
        }
    }
}
