using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// Time of the last change of the system OR table (sysORLastChange): its rows are fixed from the start, so 0.
	/// </summary>
	internal sealed class SysORLastChange : ScalarObject
	{
		public SysORLastChange() : base("1.3.6.1.2.1.1.8.0")
		{
		}

		public override ISnmpData Data
		{
			get
			{
				return new TimeTicks(0);
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}
}
