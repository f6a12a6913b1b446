/*
 * Serves the interface type column as the integer value of the .NET NetworkInterfaceType enum. The
 * value is cast once in the constructor, returned unchanged on every get, and sets are refused.
 */
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	internal sealed class InterfaceType : ScalarObject
	{
		public InterfaceType(int index, NetworkInterface networkInterface) : base("1.3.6.1.2.1.2.2.1.3.{0}", index)
		{
			data = new Integer32((int)networkInterface.NetworkInterfaceType);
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
