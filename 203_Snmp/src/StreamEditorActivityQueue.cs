/*
 * Exposes one network interface's type as a read-only Integer32 at interface-table column 3. The
 * value is taken from the interface once, at construction.
 */
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;

namespace PRIRORA.Snmp
{
    internal sealed class StreamEditorActivityQueue : ScalarObject
    {
        private readonly ISnmpData firstUserData;

        public StreamEditorActivityQueue(int queryHeader, NetworkInterface currentKeywords)
            : base("1.3.6.1.2.1.2.2.1.3.{0}", queryHeader)
        {
            // The NetworkInterfaceType enum is cast to its numeric value and captured now. A later
            // change in the interface type is not picked up.
            firstUserData = new Integer32((int)currentKeywords.NetworkInterfaceType);
        }
    
        public override ISnmpData Data
        {
            get
            {
                return firstUserData;
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
