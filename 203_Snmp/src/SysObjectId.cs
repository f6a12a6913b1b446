using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// System object id (sysObjectID): the maker's enterprise OID, under which the product objects sit.
	/// </summary>
	internal sealed class SysObjectId : ScalarObject
	{
		public SysObjectId() : base("1.3.6.1.2.1.1.2.0")
		{
		}

		public override ISnmpData Data
		{
			get
			{
				return new ObjectIdentifier("1.3.6.1.4.1.28174");
			}

			set
			{
				throw new AccessFailureException();
			}
		}
	}
}
