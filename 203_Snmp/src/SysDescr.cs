using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// System description (sysDescr): the operating system the console runs on.
	/// </summary>
	internal sealed class SysDescr : ScalarObject
	{
		public SysDescr() : base("1.3.6.1.2.1.1.1.0")
		{
		}

		public override ISnmpData Data
		{
			get
			{
				return new OctetString(System.Environment.OSVersion.VersionString);
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}
}
