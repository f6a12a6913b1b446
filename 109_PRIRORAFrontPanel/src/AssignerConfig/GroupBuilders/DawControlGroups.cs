using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
	/// <summary>
	/// Builds the DAW pop-out control and function groups, and swaps each DAW's per-port functions
	/// whenever that DAW's first port changes.
	/// </summary>
	public class DawControlGroups : GroupBuilder
	{
		/// <summary>
		/// Group with which daw control functions can be swapped.  Used to put the faders
		/// under DAW control.
		/// </summary>
		private const string PerPortSwapPoint = "PortSwap";

		/// <summary>
		/// Group containing daw control controls.
		/// </summary>
		public const string DawPopoutControlGroupName = "DawPopoutControls";

		/// <summary>
		/// Group containing daw function-related functions.
		/// </summary>
		public const string DawPopoutFunctionGroupName = "DawPopoutFunctions";

		/// <summary>
		/// Group containing per-port controls for daw control.
		/// </summary>
		private const string PortFunctionsControlGroupName = DawPopoutControlGroupName + ".Port";

		/// <summary>
		/// Group containing per-port functions for daw control.
		/// </summary>
		private const string PerPortFunctionGroupName = "DawPopoutPortFunctions";

		/// <summary>
		/// Builds a <see cref="DawControlGroups"/> object.
		/// </summary>
		public DawControlGroups()
		{
			/* Connect each daw to its first port. */
			foreach (int dawNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Daws))
			{
				// Called once per DAW. Swaps happen only in response to later first-port events,
				// not during construction.
				ConnectToDawToFirstPortFunction(dawNumber);
			}
		}

		/// <summary>
		/// Swaps the given port into the port group for the given daw.
		/// </summary>
		/// <param name="dawNumber"> Daw to try to control.  </param>
		/// <param name="portNumber"> Port to attempt to control.  <c>null</c> for blank port. </param>
		private void SwapInPort(int dawNumber, int? portNumber)
		{
			FunctionGroup dawFunctionGroup = GroupManager.Instance.FindFunctionGroup(new FunctionGroupId(DawPopoutFunctionGroupName, AssignerRegularity.Daws, dawNumber));
			// A null port maps to the blank group id, so swapping it in clears the DAW's per-port
			// slot instead of leaving the previous port's functions in place.
			FunctionGroupId portGroupId = portNumber.HasValue ? new FunctionGroupId(PerPortFunctionGroupName, AssignerRegularity.DawPorts, portNumber.Value) : FunctionGroup.BlankFunctionGroupId;
			FunctionGroup portFunctionGroup = GroupManager.Instance.FindFunctionGroup(portGroupId);

			if (dawFunctionGroup == null || portGroupId == null)
				PriroraAssert.Assert(false, "DawControlGroups.SwapInPort failed to find group(s) for daw " + dawNumber + ", port " + portNumber);
			else
				dawFunctionGroup.Swap(PerPortSwapPoint, portFunctionGroup);
		}

		/// <summary>
		/// Creates one control per DAW that follows the FirstPort function and swaps port groups as
		/// it changes.
		/// </summary>
		private void ConnectToDawToFirstPortFunction(int dawNumber)
		{
			AutoEventAssignerControl firstPortControl = new AutoEventAssignerControl("DawControlGroups.FirstPort", AssignerRegularity.DawControl, dawNumber);

			// The handler keeps this method's dawNumber parameter, so each DAW's control swaps
			// only its own DAW's port group.
			firstPortControl.DisplayChanged += (sender, e) => OnFirstPortChanged(e, dawNumber);

			// Binds the hidden control to this DAW's FirstPort function. Its display changes are
			// what drive the swap.
			Assigner.TheAssigner.AssignById(firstPortControl, new NetworkFunctionId("FirstPort", AssignerRegularity.Daws, dawNumber, 0, AssignerFunctionLocation.HoldLatch));
		}

		private void OnFirstPortChanged(ValueEventArgs e, int dawNumber)
		{
			NullableIntValueEventArgs intEvent = e as NullableIntValueEventArgs;

			// Only nullable-int events carry a port number; any other event type is ignored and
			// the current port group stays in place.
			if (intEvent == null)
				return;

			int? portNumber = intEvent.NullableIntValue;
			SwapInPort(dawNumber, portNumber);
		}

		/// <summary>
		/// Builds all the ControlGroups described by this GroupBuilder.
		/// </summary>
		protected override void BuildControlGroups()
		{
			MakeDawControlPopoutControlGroups();
		}

		/// <summary>
		/// Builds all the functionGroups described by this GroupBuilder.
		/// </summary>
		protected override void BuildFunctionGroups()
		{
			MakeDawControlPopoutFunctionGroups();
		}

		/// <summary>
		/// Creates the pop-out control groups.
		/// </summary>
		private void MakeDawControlPopoutControlGroups()
		{
			/* For each daw... */
			foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.Daws))
			{
				ControlGroup dawGroup = new ControlGroup(specifier.ToControlGroupId(DawPopoutControlGroupName));

				dawGroup.AddControl("Daw.QueryAuto")
					.AddControl("Daw.QueryRec");

				// The per-port controls live in a child group whose name is the pop-out group name
				// plus ".Port", nested inside the DAW's group.
				ControlGroup portGroup = new ControlGroup(specifier.ToControlGroupId(PortFunctionsControlGroupName));
				dawGroup.AddControlGroup(portGroup);
				
				// Kept in the same order and count (40) as the per-port functions added below,
				// from Pan through GotoMarker1; keep both lists in step when adding or removing an
				// entry.
				portGroup.AddControl("Daw.Pan")
					.AddControl("Daw.SendA")
					.AddControl("Daw.SendB")
					.AddControl("Daw.SendC")
					.AddControl("Daw.SendD")
					.AddControl("Daw.SendE")
					.AddControl("Daw.Mute")
					.AddControl("Daw.AutoOff")
					.AddControl("Daw.AutoRead")
					.AddControl("Daw.AutoWrite")
					.AddControl("Daw.AutoLatch")
					.AddControl("Daw.AutoTouch")
					.AddControl("Daw.AutoTrim")
					.AddControl("Daw.Play")
					.AddControl("Daw.Stop")
					.AddControl("Daw.Rec")
					.AddControl("Daw.Rw")
					.AddControl("Daw.Fw")
					.AddControl("Daw.Rtz")
					.AddControl("Daw.Loop")
					.AddControl("Daw.EdShift")
					.AddControl("Daw.EdOption")
					.AddControl("Daw.EdAlt")
					.AddControl("Daw.EdControl")
					.AddControl("Daw.EdUndo")
					.AddControl("Daw.ChanDown")
					.AddControl("Daw.ChanUp")
					.AddControl("Daw.BankDown")
					.AddControl("Daw.BankUp")
					.AddControl("Daw.Flip")
					.AddControl("Daw.AutoSuspend")
					.AddControl("Daw.Default")
					.AddControl("Daw.GroupSuspend")
					.AddControl("Daw.AllRecord")
					.AddControl("Daw.ToStart")
					.AddControl("Daw.ToEnd")
					.AddControl("Daw.Fill")
					.AddControl("Daw.Prev")
					.AddControl("Daw.Next")
					.AddControl("Daw.GotoMarker1");
			}
		}

		/// <summary>
		/// Creates the pop-out functions groups.
		/// </summary>
		private void MakeDawControlPopoutFunctionGroups()
		{
			foreach (FunctionGroupSpecifier specifier in GetFunctionGroupSpecifiers(AssignerRegularity.Daws))
			{
				FunctionGroup dawFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId(DawPopoutFunctionGroupName));

				// Two query functions, matching the two query controls added to each DAW control
				// group.
				dawFunctionGroup.AddFunction("DawQueryAction.Auto", AssignerFunctionLocation.DawQueryAction)
					.AddFunction("DawQueryAction.Rec", AssignerFunctionLocation.DawQueryAction);

				/* Here add the blank swap point */
				dawFunctionGroup.AddBlankFunctionGroup(PerPortSwapPoint);
			}

			// One function group per DAW port. SwapInPort looks these up by the same name,
			// DawPorts regularity and port number, so the name and regularity must match there.
			foreach (FunctionGroupSpecifier specifier in GetFunctionGroupSpecifiers(AssignerRegularity.DawPorts))
			{
				FunctionGroup portFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId(PerPortFunctionGroupName));
				// Same order and count (40) as the per-port controls above, so add or remove
				// entries in both lists together.
				portFunctionGroup.AddFunction("Pan", AssignerFunctionLocation.HoldLatch)
					.AddFunction("SendA", AssignerFunctionLocation.HoldLatch)
					.AddFunction("SendB", AssignerFunctionLocation.HoldLatch)
					.AddFunction("SendC", AssignerFunctionLocation.HoldLatch)
					.AddFunction("SendD", AssignerFunctionLocation.HoldLatch)
					.AddFunction("SendE", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Mute", AssignerFunctionLocation.HoldLatch)
					.AddFunction("HoldLatch.AutoOff", AssignerFunctionLocation.HoldLatch)
					.AddFunction("HoldLatch.AutoRead", AssignerFunctionLocation.HoldLatch)
					.AddFunction("HoldLatch.AutoWrite", AssignerFunctionLocation.HoldLatch)
					.AddFunction("HoldLatch.AutoLatch", AssignerFunctionLocation.HoldLatch)
					.AddFunction("HoldLatch.AutoTouch", AssignerFunctionLocation.HoldLatch)
					.AddFunction("HoldLatch.AutoTrim", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Play", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Stop", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Rec", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Rw", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Fw", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Rtz", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Loop", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Latch.EdShift", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Latch.EdOption", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Latch.EdAlt", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Latch.EdControl", AssignerFunctionLocation.HoldLatch)
					.AddFunction("EdUndo", AssignerFunctionLocation.HoldLatch)
					.AddFunction("ChanDown", AssignerFunctionLocation.HoldLatch)
					.AddFunction("ChanUp", AssignerFunctionLocation.HoldLatch)
					.AddFunction("BankDown", AssignerFunctionLocation.HoldLatch)
					.AddFunction("BankUp", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Flip", AssignerFunctionLocation.HoldLatch)
					.AddFunction("AutoSuspend", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Latch.Default", AssignerFunctionLocation.HoldLatch)
					.AddFunction("GroupSuspend", AssignerFunctionLocation.HoldLatch)
					.AddFunction("AllRecord", AssignerFunctionLocation.HoldLatch)
					.AddFunction("ToStart", AssignerFunctionLocation.HoldLatch)
					.AddFunction("ToEnd", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Fill", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Prev", AssignerFunctionLocation.HoldLatch)
					.AddFunction("Next", AssignerFunctionLocation.HoldLatch)
					.AddFunction("GotoMarker1", AssignerFunctionLocation.HoldLatch);
			}
		}
	}
}
