/*
 * Builds the agent's object store from a fixed set of system, sysOR and interface objects,
 * followed by LED status objects under a root chosen by console family. Every console gets two PSU
 * objects and three NIC objects, and the Broadcast family adds four more PSU and three more NIC
 * objects. Each status object listens to its own control id, so these names must match the
 * controls that raise their display events.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using static PRIRORA.NetworkTypes.AssignerRegularity;

namespace PRIRORA.Snmp
{
	public static class BuildObjectStore
	{
		public static ObjectStore GetLiveObjectStore()
		{
			var objectStore = new ObjectStore();
			objectStore.Add(new SysDescr());
			objectStore.Add(new SysObjectId());
			objectStore.Add(new SysContact());
			objectStore.Add(new SysName());
			objectStore.Add(new SysLocation());
			objectStore.Add(new SysServices());
			objectStore.Add(new SysORLastChange());
			objectStore.Add(new SysORTable());
			objectStore.Add(new IfNumber());
			objectStore.Add(new IfTable());
			objectStore.Add(new PRIRORA.Snmp.Uptime());
			string text = GetProductOidRoot();
			// The two power supplies share one control name and differ only by sub-index, 0 and 1.
			// Under a Broadcast root the first one lands at 1.3.6.1.4.1.28174.10.1.1.1.0, where
			// the trailing .0 is the scalar instance.
			objectStore.Add(new PsuStatusObject(new ControlId("Snmp.Object.PsuStatus", PerConsole, 0, 0), text + ".1.1.1.0"));
			objectStore.Add(new PsuStatusObject(new ControlId("Snmp.Object.PsuStatus", PerConsole, 0, 1), text + ".1.1.2.0"));
			if (Options.Options.IsBroadcastFamily)
			{
				objectStore.Add(new PsuStatusObject(new ControlId("Snmp.Object.MainDspMainPsu", PerConsole, 0, 0), text + ".1.1.3.0"));
				objectStore.Add(new PsuStatusObject(new ControlId("Snmp.Object.MainDspBackupPsu", PerConsole, 0, 0), text + ".1.1.4.0"));
				objectStore.Add(new PsuStatusObject(new ControlId("Snmp.Object.BackupDspMainPsu", PerConsole, 0, 0), text + ".1.1.5.0"));
				objectStore.Add(new PsuStatusObject(new ControlId("Snmp.Object.BackupDspBackupPsu", PerConsole, 0, 0), text + ".1.1.6.0"));
			}
			// NIC objects sit under branch .1.2 and power supplies under .1.1, each numbered in
			// the order it is added.
			objectStore.Add(new NicStatusObject(new ControlId("Snmp.Object.DanteNicPrimary", PerConsole, 0, 0), text + ".1.2.1.0"));
			objectStore.Add(new NicStatusObject(new ControlId("Snmp.Object.DanteNicSecondary", PerConsole, 0, 0), text + ".1.2.2.0"));
			objectStore.Add(new NicStatusObject(new ControlId("Snmp.Object.ConnectivityNic", PerConsole, 0, 0), text + ".1.2.3.0"));
			if (Options.Options.IsBroadcastFamily)
			{
				objectStore.Add(new NicStatusObject(new ControlId("Snmp.Object.OcpNicPrimary", PerConsole, 0, 0), text + ".1.2.4.0"));
				objectStore.Add(new NicStatusObject(new ControlId("Snmp.Object.OcpNicSecondary", PerConsole, 0, 0), text + ".1.2.5.0"));
				objectStore.Add(new NicStatusObject(new ControlId("Snmp.Object.StudioIntegrationNic", PerConsole, 0, 0), text + ".1.2.6.0"));
			}
			return objectStore;
		}

		private const string EnterpriseOid = "1.3.6.1.4.1.28174";

		/// <summary>
		/// Broadcast is checked first, so it wins if both flags are set. If neither flag is set,
		/// the assertion fires and the objects fall back to the bare enterprise root.
		/// </summary>
		private static string GetProductOidRoot()
		{
			if (Options.Options.IsBroadcastFamily)
			{
				return "1.3.6.1.4.1.28174.10";
			}
			if (Options.Options.IsLiveFamily)
			{
				return "1.3.6.1.4.1.28174.11";
			}
			PriroraAssert.Assert(false, "Expected console to be Live or Broadcast");
			return EnterpriseOid;
		}
	}
}
