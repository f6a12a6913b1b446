/*
 * Serves column 4 of one sysORTable row, the TimeTicks passed in. The value stays fixed rather
 * than advancing, and writes are refused.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class SysOrUpTime : ScalarObject
	{
		public SysOrUpTime(int index, TimeTicks upTime) : base("1.3.6.1.2.1.1.9.1.4.{0}", index)
		{
			data = upTime;
		}

		public override ISnmpData Data
		{
			get
			{
				return data;
			}

			set
			{
				throw new AccessFailureException();
			}
		}

		private readonly TimeTicks data;
	}
}
