/*
 * Answers the interface-specific column with the fixed object identifier 0.0, built once in the
 * constructor and the same for every row index. Writes throw AccessFailureException.
 */
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class InterfaceSpecific : ScalarObject
	{
		public InterfaceSpecific(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.22.{0}", index)
		{
			data = new ObjectIdentifier("0.0");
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
