/*
 * Declares the console-wide SNMP transfer credential settings as one control group and one
 * function group of six entries each. The two group ids are static readonly fields, so other code
 * can refer to these groups by the same id. Both methods add their entries in the same order,
 * pairing each control with a function.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    public class SnmpTransferCredentialsGroup : GroupBuilder
    {
        public SnmpTransferCredentialsGroup()
        {
        }

        /// <summary>
        /// The id is built with PerConsole regularity and index 0, the same scope given to every
        /// control the group holds.
        /// </summary>
        public readonly static ControlGroupId SnmpTransferCredentialsControlGroupId = 
            new ControlGroupId("SnmpTransferCredentialsControls", AssignerRegularity.PerConsole, 0, 0);

        public readonly static FunctionGroupId SnmpTransferCredentialsFunctionGroupId =
            new FunctionGroupId("SnmpTransferCredentialsFunctions", AssignerRegularity.PerConsole, 0, 0);

        protected override void BuildControlGroups()
        {
            ControlGroup cg = new ControlGroup(SnmpTransferCredentialsControlGroupId);
            // Control names carry a "Snmp.Transfer." prefix, and their order here matches the
            // order of the functions added in BuildFunctionGroups.
            cg.AddControl("Snmp.Transfer.Enabled", AssignerRegularity.PerConsole, 0, 0);
            cg.AddControl("Snmp.Transfer.Username", AssignerRegularity.PerConsole, 0, 0);
            cg.AddControl("Snmp.Transfer.Privacy", AssignerRegularity.PerConsole, 0, 0);
            cg.AddControl("Snmp.Transfer.Authentication", AssignerRegularity.PerConsole, 0, 0);
            cg.AddControl("Snmp.Transfer.PrivProtocol", AssignerRegularity.PerConsole, 0, 0);
            cg.AddControl("Snmp.Transfer.AuthProtocol", AssignerRegularity.PerConsole, 0, 0);
        }
        protected override void BuildFunctionGroups()
        {
            FunctionGroup fg = new FunctionGroup(SnmpTransferCredentialsFunctionGroupId);
            // The functions are located on the audio server, and their names leave out the
            // "Transfer" segment used by the matching controls.
            fg.AddFunction("Snmp.Enabled", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            fg.AddFunction("Snmp.Username", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            fg.AddFunction("Snmp.Privacy", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            fg.AddFunction("Snmp.Authentication", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            fg.AddFunction("Snmp.PrivProtocol", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            fg.AddFunction("Snmp.AuthProtocol", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }
    }
}
