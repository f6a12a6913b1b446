using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    public class SnmpObjectGroups : PRIRORA.AssignerGroups.GroupBuilder
    {
        public SnmpObjectGroups()
            : base()
        {
        }

        public static readonly ControlGroupId SnmpObjectsControlGroupId = new ControlGroupId("SnmpObjectControls", AssignerRegularity.ACTIVE);
        public static readonly FunctionGroupId SnmpObjectsFunctionGroupId = new FunctionGroupId("SnmpObjectFunctions", AssignerRegularity.ACTIVE);

        protected override void BuildControlGroups()
        {
            // Every control is added to this one group at the DISPLAY location; each of the three
            // NIC controls has its own name and uses indices 0, 0.
            var snmpObjControls = new PRIRORA.AssignerGroups.ControlGroup(SnmpObjectsControlGroupId, AssignerControlLocation.DISPLAY);

            // The quantity and location of the Psu controls is always the same
            snmpObjControls.AddControl("Snmp.Object.PsuStatus", AssignerRegularity.ACTIVE, 0, 0);
            // The second PSU control differs from the first only in its last index (1 vs 0), which
            // keeps the two supplies apart; giving both the same indices would make them collide.
            snmpObjControls.AddControl("Snmp.Object.PsuStatus", AssignerRegularity.ACTIVE, 0, 1);

            snmpObjControls.AddControl("Snmp.Object.DanteNicPrimary", AssignerRegularity.ACTIVE, 0, 0);
            snmpObjControls.AddControl("Snmp.Object.DanteNicSecondary", AssignerRegularity.ACTIVE, 0, 0);
            snmpObjControls.AddControl("Snmp.Object.ConnectivityNic", AssignerRegularity.ACTIVE, 0, 0);
        }

        protected override void BuildFunctionGroups()
        {
            var snmpObjFuctions = new PRIRORA.AssignerGroups.FunctionGroup(SnmpObjectsFunctionGroupId);

            // Region Psu Powers Functions
            snmpObjFuctions.AddFunction("PsuPowerStatus", AssignerRegularity.ACTIVE, 0, 0, AssignerFunctionLocation.PSU_FUNCTION);
            // Mirrors the control indices: function 0,1 pairs with the second PsuStatus control,
            // so the two lists must change together.
            snmpObjFuctions.AddFunction("PsuPowerStatus", AssignerRegularity.ACTIVE, 0, 1, AssignerFunctionLocation.PSU_FUNCTION);
            // EndRegion Psu Powers Functions
            
            // Region NIC Functions
            snmpObjFuctions.AddFunction("DantePrimary AdapterConnected", AssignerRegularity.OPTIONAL, 0, 0);
            snmpObjFuctions.AddFunction("DanteSecondary AdapterConnected", AssignerRegularity.OPTIONAL, 0, 0);
            // Only the LAN function is placed at HOST_ACTION; the two Dante functions give no
            // location.
            snmpObjFuctions.AddFunction("Lan AdapterConnected", AssignerRegularity.OPTIONAL, 0, 0, AssignerFunctionLocation.HOST_ACTION);
            // EndRegion NIC Functions
        }
    }
}
