/*
 * Serves one interface's hardware address as an octet string. The bytes are captured once in the
 * constructor, so a later change to the interface's address is not seen, and sets are refused.
 */
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class InterfacePhysicalAddress : ScalarObject
	{
		public InterfacePhysicalAddress(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.6.{0}", index)
		{
			data = new OctetString(networkInterface.GetPhysicalAddress().GetAddressBytes());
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
