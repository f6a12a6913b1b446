/*
 * Serves column 1 of a sysORTable row, whose value is the row index itself, so row 4 answers 4.
 * Writes are refused.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class SysOrIndex : ScalarObject
	{
		public SysOrIndex(int index) : base("1.3.6.1.2.1.1.9.1.1.{0}", index)
		{
			data = new Integer32(index);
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

		private readonly ISnmpData data;
	}
}
