using System;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Uptime.
    /// </summary>
    public sealed class Uptime : ScalarObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Uptime() : base(new ObjectIdentifier("1.3.6.1.2.1.1.3.0"))
        {
            
        }

        public override ISnmpData Data
        {
            get
            {
                // tick count is in milliseconds
                // time ticks are in hundredths of a second
                return new TimeTicks((uint)Environment.TickCount / 10);
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
