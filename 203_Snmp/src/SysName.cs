using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// System name (sysName): the machine name.
	/// </summary>
	internal sealed class SysName : ScalarObject
	{
		public SysName() : base("1.3.6.1.2.1.1.5.0")
		{
		}

		public override ISnmpData Data
		{
			get
			{
				return new OctetString(System.Environment.MachineName);
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}
}
