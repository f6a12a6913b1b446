/*
 * Builds the object store that backs the SNMP agent: it adds the standard system and interface
 * objects, then adds console objects whose OIDs sit under an enterprise base chosen by console
 * family. Broadcast consoles get four power-supply objects and six network-card objects, and other
 * consoles get only the three shared network-card objects. Each console object is given a control
 * id and an OID string built from that base, and it updates its reset status when that control's
 * LED display changes.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Objects;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Snmp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Helper class for the Snmp Service.
    /// Constructs the ISnmpObjects that make up the server and registers their dependencies.
    /// </summary>
    internal static class IconStackGroupAttribute
    {
        /// <summary>
        /// Private enterprise prefix; GetEnterpriseBase appends a family suffix to it.
        /// </summary>
        private const string EnterpriseOid = "1.3.6.1.4.1.28174";

        /// <summary>
        /// The enterprise base to use for the console family.
        /// </summary>
        private static string GetEnterpriseBase()
        {
            // Broadcast is tested first, so if both family flags were true the ".10" base would
            // win, e.g. "1.3.6.1.4.1.28174.10".
            if (Options.Options.IsBroadcastFamily)
            {
                return string.Format("{0}.10", EnterpriseOid);
            }
            else if (Options.Options.IsLiveFamily)
            {
                return string.Format("{0}.11", EnterpriseOid);
            }
            else
            {
                // If neither family matches, the assert fires and the bare enterprise prefix is
                // returned, so the console objects are still registered under it.
                PriroraAssert.Assert(false, "Expected console to be Live or Broadcast");
                return string.Format("{0}", EnterpriseOid);
            }
        }

        /// <summary>
        /// Each call builds a new store and new console objects, and each console object subscribes
        /// to its own control when it is constructed.
        /// </summary>
        internal static ObjectStore AttachConnection()
        {
            ObjectStore manager = new ObjectStore();

            // Register the standard system objects.
            manager.Add(new SysDescr());
            manager.Add(new SysObjectId());
            manager.Add(new SysContact());
            manager.Add(new SysName());
            manager.Add(new SysLocation());
            manager.Add(new SysServices());
            manager.Add(new SysORLastChange());
            manager.Add(new SysORTable());
            manager.Add(new IfNumber());
            manager.Add(new IfTable());
            manager.Add(new Uptime());

            // Register the console specific objects
            string devices = GetEnterpriseBase();

            // Power-supply objects exist only on Broadcast, at .1.1.3.0 to .1.1.6.0; e.g.
            // MainDspMainPsu becomes "1.3.6.1.4.1.28174.10.1.1.3.0".
            if (Options.Options.IsBroadcastFamily)
            {
                manager.Add(new StoreListGroupAttribute(new ControlId("Snmp.Object.MainDspMainPsu", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.1.3.0", devices)));
                manager.Add(new StoreListGroupAttribute(new ControlId("Snmp.Object.MainDspBackupPsu", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.1.4.0", devices)));
                manager.Add(new StoreListGroupAttribute(new ControlId("Snmp.Object.BackupDspMainPsu", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.1.5.0", devices)));
                manager.Add(new StoreListGroupAttribute(new ControlId("Snmp.Object.BackupDspBackupPsu", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.1.6.0", devices)));
            }

            // Network-card objects report LED on as 3 (ongoing), off as 1 (none), and any other
            // status as 2 (requested).
            manager.Add(new LineInvokerGroupAttribute(new ControlId("Snmp.Object.DanteNicPrimary", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.2.1.0", devices)));
            manager.Add(new LineInvokerGroupAttribute(new ControlId("Snmp.Object.DanteNicSecondary", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.2.2.0", devices)));
            manager.Add(new LineInvokerGroupAttribute(new ControlId("Snmp.Object.ConnectivityNic", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.2.3.0", devices)));

            // Broadcast extends the network-card branch with indices 4 to 6, after the three
            // indices shared by both families.
            if (Options.Options.IsBroadcastFamily)
            {
                manager.Add(new LineInvokerGroupAttribute(new ControlId("Snmp.Object.OcpNicPrimary", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.2.4.0", devices)));
                manager.Add(new LineInvokerGroupAttribute(new ControlId("Snmp.Object.OcpNicSecondary", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.2.5.0", devices)));
                manager.Add(new LineInvokerGroupAttribute(new ControlId("Snmp.Object.StudioIntegrationNic", AssignerRegularity.WriteAssigner, 0, 0), string.Format("{0}.1.2.6.0", devices)));
            }

            return manager;
        }
    }
}
