/*
 * Serves column 2 of one sysORTable row, the object identifier supplied by the caller, fixed at
 * construction. Sets throw AccessFailureException.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class SysOrId : ScalarObject
	{
		public SysOrId(int index, ObjectIdentifier id) : base("1.3.6.1.2.1.1.9.1.2.{0}", index)
		{
			data = id;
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

		private readonly ObjectIdentifier data;
	}
}
