using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// System services (sysServices): 72, a host offering application and end-to-end services (layers 7 and 4).
	/// </summary>
	internal sealed class SysServices : ScalarObject
	{
		public SysServices() : base("1.3.6.1.2.1.1.7.0")
		{
		}

		public override ISnmpData Data
		{
			get
			{
				return new Integer32(72);
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}
}
