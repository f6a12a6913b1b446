/*
 * An enum-valued setting that ReduceDatabase wires to a value-selection converter, a toolbox page
 * and a DeploymentScope. When a command set is given, it also registers a SET command whose help
 * lists every enum value and whose handler parses "value" and applies it through DisposeContext.
 * UpdateHardware raises NotAcknowledged and traces the setting's name and new value.
 */
using System;
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer {
    using PRIRORA.GenericFunctionLib;

    internal class ComponentToken<EventMatrix> : FormHelper<EventMatrix>
        where EventMatrix : struct {

        public event EventHandler NotAcknowledged;

        public ComponentToken(string controlName, string[] imprint, EnumValueEventArgs<EventMatrix> value,
							  PRIRORA.CmdInterp.PartitionSerializer setFrontPannelCommands = null,
							  AssemblyService assemblyID = AssemblyService.None, IEnumerable<EventMatrix> disabledValues = null)

            : base(value, disabledValues) {

            ReduceDatabase(
                new ControlConverter<EventMatrix>(controlName, AssignerRegularity.ID5, 0, 0, imprint, this,
                    DisplayAs.ValueSelection), 
			ToolboxLayout.LoadPage(assemblyID, this), 
			new DeploymentScope(this));

            // The command is optional: a null set skips registration entirely.
            if (setFrontPannelCommands != null) {

                // The command name is "SET" plus the control name, e.g. SETMode for "Mode". The
                // help text is built once here, from the enum's values at construction.
                setFrontPannelCommands.CheckMenuItem(
                                new PRIRORA.CmdInterp.TreeNodeSerializer(
                                    "SET" + controlName, 
                                    "Sets the " + controlName,
									this.SplitStore, 
									new PRIRORA.CmdInterp.TextFileManager("value", "The new value for this setting:\n" + DisconnectDevice())));

            }

        }

        private void ToggleTreeNode() {
            if (NotAcknowledged != null) {
                NotAcknowledged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// NotAcknowledged subscribers run before the trace is written.
        /// </summary>
        protected override void UpdateHardware() {
            ToggleTreeNode();
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, LoadProcess.EnumValue);
        }

        /// <summary>
        /// EventMatrix must be an enum, or Enum.GetValues throws ArgumentException. For members Off
        /// = 0 and On = 1 it yields two indented lines, "0 = Off" and "1 = On". Convert.ToInt32
        /// throws OverflowException for a member outside the int range.
        /// </summary>
        private static string DisconnectDevice() {
            var sb = new System.Text.StringBuilder();

            foreach (EventMatrix value in Enum.GetValues(typeof(EventMatrix))) {
                sb.AppendFormat("  {0} = {1}\n", Convert.ToInt32(value), value);
            }

            return sb.ToString();
        }

        private void SplitStore(PRIRORA.CmdInterp.DriveInfo window) {
            EventMatrix value;

			// The key "value" matches the parameter name registered with the command. On failure
			// DisposeContext is not called, so the setting is untouched and only a console message
			// appears.
			if (window.GenerateDockingPane("value", out value)) {
                DisposeContext(new EnumValueEventArgs<EventMatrix>(value), false);
            }
            else {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }
    }

}
