using System;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    public class SnmpObjectGroups : PRIRORA.AssignerGroups.GroupBuilder
    {
        public SnmpObjectGroups()
            : base()
        {
        }

        public static readonly ControlGroupId SnmpObjectsControlGroupId = new ControlGroupId("SnmpObjectControls", AssignerRegularity.PerConsole, 0, 0);
        public static readonly FunctionGroupId SnmpObjectsFunctionGroupId = new FunctionGroupId("SnmpObjectFunctions", AssignerRegularity.PerConsole, 0, 0);

        protected override void BuildControlGroups()
        {
            // Every control is added to this one group; each of the three
            // NIC controls has its own name and uses indices 0, 0.
            var snmpObjControls = new PRIRORA.AssignerGroups.ControlGroup(SnmpObjectsControlGroupId);

            // The quantity and location of the Psu controls is always the same
            snmpObjControls.AddControl("Snmp.Object.PsuStatus", AssignerRegularity.PerConsole, 0, 0);
            // The second PSU control differs from the first only in its last index (1 vs 0), which
            // keeps the two supplies apart; giving both the same indices would make them collide.
            snmpObjControls.AddControl("Snmp.Object.PsuStatus", AssignerRegularity.PerConsole, 0, 1);

            snmpObjControls.AddControl("Snmp.Object.DanteNicPrimary", AssignerRegularity.PerConsole, 0, 0);
            snmpObjControls.AddControl("Snmp.Object.DanteNicSecondary", AssignerRegularity.PerConsole, 0, 0);
            snmpObjControls.AddControl("Snmp.Object.ConnectivityNic", AssignerRegularity.PerConsole, 0, 0);
        }

        protected override void BuildFunctionGroups()
        {
            var snmpObjFuctions = new PRIRORA.AssignerGroups.FunctionGroup(SnmpObjectsFunctionGroupId);

            // Region Psu Powers Functions
            snmpObjFuctions.AddFunction("PsuPowerStatus", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            // Mirrors the control indices: function 0,1 pairs with the second PsuStatus control,
            // so the two lists must change together.
            snmpObjFuctions.AddFunction("PsuPowerStatus", AssignerRegularity.PerConsole, 0, 1, AssignerFunctionLocation.Here);
            // EndRegion Psu Powers Functions
            
            // Region NIC Functions
            snmpObjFuctions.AddFunction("DantePrimary AdapterConnected", AssignerRegularity.PerConsole, 0, 0);
            snmpObjFuctions.AddFunction("DanteSecondary AdapterConnected", AssignerRegularity.PerConsole, 0, 0);
            // Only the LAN function is placed Here; the two Dante functions give no
            // location.
            snmpObjFuctions.AddFunction("Lan AdapterConnected", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            // EndRegion NIC Functions
        }
    }
}
