/*
 * Carries the IP address of a meter data service's host, as NetworkMeterDataServiceClient reports
 * it after each connection change; the address is fixed at construction.
 */
using System;
using System.Net;

namespace PRIRORA.MeterDataServices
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
