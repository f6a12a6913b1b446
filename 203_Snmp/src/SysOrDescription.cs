/*
 * Serves column 3 of the sysORTable row at the given index, which is the description OctetString
 * supplied by the caller. It is returned unchanged and is read-only.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class SysOrDescription : ScalarObject
	{
		public SysOrDescription(int index, OctetString description) : base("1.3.6.1.2.1.1.9.1.3.{0}", index)
		{
			data = description;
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

		private readonly OctetString data;
	}
}
