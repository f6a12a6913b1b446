using System;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Read-only row of the interface table at column 19, indexed by index; the outbound
    /// discard count is read live from the interface on every get.
    /// </summary>
    internal sealed class InterfaceOutDiscards : ScalarObject
    {
        private readonly NetworkInterface networkInterface;

        public InterfaceOutDiscards(int index, NetworkInterface networkInterface)
            : base("1.3.6.1.2.1.2.2.1.19.{0}", index)
        {
            this.networkInterface = networkInterface;
        }
    
        public override ISnmpData Data
        {
            get
            {
                try
                {
                    return new Counter32(networkInterface.GetIPStatistics().OutgoingPacketsDiscarded);
                }
                catch (System.PlatformNotSupportedException)
                {
                    return new Counter32(0);
                }
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
