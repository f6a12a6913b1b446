using System.Collections.Generic;
using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// Interface table (ifTable): one row for each network interface of the machine, numbered from 1 in
	/// the order the system lists them, read when the agent starts. The columns are those this part
	/// holds (type, speed, physical address and the outbound counters).
	/// </summary>
	internal sealed class IfTable : TableObject
	{
		public IfTable()
		{
			NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
			for (int i = 0; i < interfaces.Length; i++)
			{
				int index = i + 1;
				NetworkInterface networkInterface = interfaces[i];
				elements.Add(new InterfaceType(index, networkInterface));
				elements.Add(new InterfaceSpeed(index, networkInterface));
				elements.Add(new InterfacePhysicalAddress(index, networkInterface));
				elements.Add(new InterfaceOutOctets(index, networkInterface));
				elements.Add(new InterfaceOutUnicastPackets(index, networkInterface));
				elements.Add(new InterfaceOutNonUnicastPackets(index, networkInterface));
				elements.Add(new InterfaceOutDiscards(index, networkInterface));
				elements.Add(new InterfaceOutErrors(index, networkInterface));
				elements.Add(new InterfaceOutQueueLength(index, networkInterface));
				elements.Add(new InterfaceSpecific(index, networkInterface));
			}
		}

		protected override IEnumerable<ScalarObject> Objects
		{
			get
			{
				return elements;
			}
		}

		private readonly List<ScalarObject> elements = new List<ScalarObject>();
	}
}
