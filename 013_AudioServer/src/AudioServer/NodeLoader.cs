/*
 * Extends the switch assigner with a check that runs before the base handling. When the IconTable
 * reports edit mode and ExitStub() is zero, a press-and-release triggers RebuildMenu for this
 * assigner's index and is passed on as Off. Any other input passes through unchanged.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	sealed class NodeLoader : SwitchGenericAssignerFunction
	{
		readonly IconTable fe;

		public NodeLoader(string session, AssignerRegularity fl, int group, int id, string[] labels, GenericFunction linkedControl, IconTable fe)
			: base(session, fl, group, id, labels, linkedControl)
		{
			this.fe = fe;
		}

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
			ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
		{
			// presses while in edit mode should switch edit mode off
			if (fe.OpenNode() == FormatMonitoringMuteSoloMode.Edit && fe.ExitStub() == 0 &&
			    linkedRawInputVal is SwitchValueEventArgs sargs && sargs.SwitchValue == SwitchEventType.PressAndRelease)
			{
				fe.RebuildMenu(base.Index);	
				// jump straight back to off rather than what linkedRawInputVal would've selected.
				linkedRawInputVal = SwitchValueEventArgs.Off;				
			}

            // ignoreAction is always decided by the base implementation.
            return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
		}
	}
}
