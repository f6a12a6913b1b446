using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// System contact (sysContact): empty until a manager sets it; the value is kept while the agent runs.
	/// </summary>
	internal sealed class SysContact : ScalarObject
	{
		public SysContact() : base("1.3.6.1.2.1.1.4.0")
		{
		}

		public override ISnmpData Data
		{
			get
			{
				return data;
			}

			set
			{
				if (value == null || value.TypeCode != SnmpType.OctetString)
				{
					throw new System.ArgumentException("The value must be an octet string.", nameof(value));
				}

				data = (OctetString)value;
			}
		}

		private OctetString data = OctetString.Empty;
	}
}
