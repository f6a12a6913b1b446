using System.Collections.Generic;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;

namespace PRIRORA.Snmp
{
	/// <summary>
	/// System OR table (sysORTable): the MIB modules whose objects the agent serves, the SNMPv2 MIB
	/// (system group) and the interfaces MIB, present since the agent started.
	/// </summary>
	internal sealed class SysORTable : TableObject
	{
		public SysORTable()
		{
			AddRow(1, "1.3.6.1.6.3.1", "The MIB module for SNMP entities");
			AddRow(2, "1.3.6.1.2.1.31", "The MIB module to describe generic objects for network interface sub-layers");
		}

		protected override IEnumerable<ScalarObject> Objects
		{
			get
			{
				return elements;
			}
		}

		private void AddRow(int index, string id, string description)
		{
			elements.Add(new SysOrIndex(index));
			elements.Add(new SysOrId(index, new ObjectIdentifier(id)));
			elements.Add(new SysOrDescription(index, new OctetString(description)));
			elements.Add(new SysOrUpTime(index, new TimeTicks(0)));
		}

		private readonly List<ScalarObject> elements = new List<ScalarObject>();
	}
}
