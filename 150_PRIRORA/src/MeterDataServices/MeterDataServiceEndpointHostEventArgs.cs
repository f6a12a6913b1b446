/*
 * Carries the IP address of the meter data service host, passed to ServiceHostIpChanged after each
 * connection state change.
 */
using System;
using System.Net;

namespace MeterDataServices
{
    public class MeterDataServiceEndpointHostEventArgs : EventArgs
    {
        private readonly IPAddress meterDataServiceHostIpAddress;

        public MeterDataServiceEndpointHostEventArgs(IPAddress meterDataServiceHostIpAddress)
        {
            this.meterDataServiceHostIpAddress = meterDataServiceHostIpAddress;
        }

        public IPAddress MeterDataServiceHostIpAddress => meterDataServiceHostIpAddress;
    }
}
