/*
 * Static glue between keyboard controls and the global Assigner: it binds a control to a function
 * described by a specifier, and it fakes a switch press on an AssignerControl.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.VirtualKeyboard
{
	public static class AssignerHelpers
	{
		public static void AssignControlToFunction(AssignableControl control, AssignerFunctionSpecifier functionSpecifier)
		{
			// A null specifier leaves the control unassigned instead of failing.
			if (functionSpecifier == null)
			{
				return;
			}

			NetworkFunctionId networkFunction = functionSpecifier.ToNetworkFunctionId();
			Assigner.TheAssigner.AssignById(control, networkFunction);
		}

		public static void InjectSwitchPressInputToAssignerControl(AssignerControl assignerControl)
		{
			// Press is sent before Release, so the control receives one complete press-and-release
			// cycle.
			assignerControl.Send(SwitchValueEventArgs.Press);
			assignerControl.Send(SwitchValueEventArgs.Release);
		}
	}
}
