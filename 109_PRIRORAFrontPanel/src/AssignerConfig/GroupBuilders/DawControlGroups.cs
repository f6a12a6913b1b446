/*
 * Builds the assigner's DAW pop-out groups and keeps each controlled DAW's function group pointed
 * at the MIDI port the audio server reports as that DAW's first port. For every controlled DAW
 * there is a control group of query controls with a nested per-port control group, and a function
 * group of two query functions plus an empty swap point. A separate function group of per-port
 * functions is built for each DAW-control MIDI port. The constructor listens to a "FirstPort"
 * network function per DAW, and each reported value swaps the matching port function group into
 * that DAW's swap point, or the blank group when the value is null.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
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
			foreach (int dawNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerControlledDaw))
			{
				// One listener is set up per DAW number, so each DAW follows its own first-port
				// value independently.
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
			// The DAW group is looked up under the same name, regularity and DAW number used when
			// the function groups are built, with sub-index 0.
			FunctionGroup dawFunctionGroup = GroupManager.Instance.FindFunctionGroup(new FunctionGroupId(DawPopoutFunctionGroupName, AssignerRegularity.PerControlledDaw, dawNumber, 0));
			// A null port maps to the blank function group id, so the swap point is emptied rather
			// than left on the previous port; for example, port 3 selects the
			// PerPortFunctionGroupName group with index 3.
			FunctionGroupId portGroupId = portNumber.HasValue ? new FunctionGroupId(PerPortFunctionGroupName, AssignerRegularity.PerDawControlMidiPort, portNumber.Value, 0) : FunctionGroup.BlankFunctionGroupId;
			FunctionGroup portFunctionGroup = GroupManager.Instance.FindFunctionGroup(portGroupId);

			// If either group cannot be found, the assert fires and no swap is made, so the DAW
			// keeps whatever group already sits in its swap point.
			if (dawFunctionGroup == null || portFunctionGroup == null)
				PriroraAssert.Assert(false, "DawControlGroups.SwapInPort failed to find group(s) for daw " + dawNumber + ", port " + portNumber);
			else
				dawFunctionGroup.Swap(PerPortSwapPoint, portFunctionGroup);
		}

		private void ConnectToDawToFirstPortFunction(int dawNumber)
		{
			// The control uses PerDawChan regularity with the DAW number as its index and exists
			// only to receive the FirstPort value for this DAW.
			AutoEventAssignerControl firstPortControl = new AutoEventAssignerControl("DawControlGroups.FirstPort", AssignerRegularity.PerDawChan, dawNumber);

			// The lambda captures dawNumber, so each DAW's handler swaps only that DAW's own
			// group.
			firstPortControl.DisplayChanged += (sender, e) => OnFirstPortChanged(e, dawNumber);

			// Binding the control to the audio server's FirstPort function for this DAW is what
			// makes its display changes reach OnFirstPortChanged.
			Assigner.TheAssigner.AssignById(firstPortControl, new NetworkFunctionId("FirstPort", AssignerRegularity.PerControlledDaw, dawNumber, 0, AssignerFunctionLocation.AudioServer));
		}

		private void OnFirstPortChanged(ValueEventArgs e, int dawNumber)
		{
			// Only nullable-int events carry a port number; any other event type is ignored and
			// leaves the current swap unchanged.
			NullableIntValueEventArgs intEvent = e as NullableIntValueEventArgs;

			if (intEvent == null)
				return;

			// A null value here means no port and selects the blank group in SwapInPort.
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
			foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.PerControlledDaw))
			{
				// One control group is created per controlled-DAW specifier, named
				// DawPopoutControlGroupName.
				ControlGroup dawGroup = new ControlGroup(specifier.ToControlGroupId(DawPopoutControlGroupName));

				dawGroup.AddControl("Daw.QueryAuto")
					.AddControl("Daw.QueryRec");

				// The per-port control group is nested inside the DAW group. Its 40 controls run
				// in the same order as the 40 functions in the per-port function group, with
				// differing names, e.g. "Daw.AutoOff" against "HoldLatch.AutoOff".
				ControlGroup portGroup = new ControlGroup(specifier.ToControlGroupId(PortFunctionsControlGroupName));
				dawGroup.AddControlGroup(portGroup);
				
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
			foreach (FunctionGroupSpecifier specifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerControlledDaw))
			{
				FunctionGroup dawFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId(DawPopoutFunctionGroupName));

				// These two query functions belong to the DAW itself and stay in place when ports
				// are swapped.
				dawFunctionGroup.AddFunction("DawQueryAction.Auto", AssignerFunctionLocation.AudioServer)
					.AddFunction("DawQueryAction.Rec", AssignerFunctionLocation.AudioServer);

				/* Here add the blank swap point */
				dawFunctionGroup.AddBlankFunctionGroup(PerPortSwapPoint);
			}

			// Port function groups are built per MIDI port, not per DAW, so any DAW can have any
			// port's group swapped in.
			foreach (FunctionGroupSpecifier specifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerDawControlMidiPort))
			{
				FunctionGroup portFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId(PerPortFunctionGroupName));
				// Every per-port function is placed on the audio server, the same location as the
				// FirstPort function that drives the swap.
				portFunctionGroup.AddFunction("Pan", AssignerFunctionLocation.AudioServer)
					.AddFunction("SendA", AssignerFunctionLocation.AudioServer)
					.AddFunction("SendB", AssignerFunctionLocation.AudioServer)
					.AddFunction("SendC", AssignerFunctionLocation.AudioServer)
					.AddFunction("SendD", AssignerFunctionLocation.AudioServer)
					.AddFunction("SendE", AssignerFunctionLocation.AudioServer)
					.AddFunction("Mute", AssignerFunctionLocation.AudioServer)
					.AddFunction("HoldLatch.AutoOff", AssignerFunctionLocation.AudioServer)
					.AddFunction("HoldLatch.AutoRead", AssignerFunctionLocation.AudioServer)
					.AddFunction("HoldLatch.AutoWrite", AssignerFunctionLocation.AudioServer)
					.AddFunction("HoldLatch.AutoLatch", AssignerFunctionLocation.AudioServer)
					.AddFunction("HoldLatch.AutoTouch", AssignerFunctionLocation.AudioServer)
					.AddFunction("HoldLatch.AutoTrim", AssignerFunctionLocation.AudioServer)
					.AddFunction("Play", AssignerFunctionLocation.AudioServer)
					.AddFunction("Stop", AssignerFunctionLocation.AudioServer)
					.AddFunction("Rec", AssignerFunctionLocation.AudioServer)
					.AddFunction("Rw", AssignerFunctionLocation.AudioServer)
					.AddFunction("Fw", AssignerFunctionLocation.AudioServer)
					.AddFunction("Rtz", AssignerFunctionLocation.AudioServer)
					.AddFunction("Loop", AssignerFunctionLocation.AudioServer)
					.AddFunction("Latch.EdShift", AssignerFunctionLocation.AudioServer)
					.AddFunction("Latch.EdOption", AssignerFunctionLocation.AudioServer)
					.AddFunction("Latch.EdAlt", AssignerFunctionLocation.AudioServer)
					.AddFunction("Latch.EdControl", AssignerFunctionLocation.AudioServer)
					.AddFunction("EdUndo", AssignerFunctionLocation.AudioServer)
					.AddFunction("ChanDown", AssignerFunctionLocation.AudioServer)
					.AddFunction("ChanUp", AssignerFunctionLocation.AudioServer)
					.AddFunction("BankDown", AssignerFunctionLocation.AudioServer)
					.AddFunction("BankUp", AssignerFunctionLocation.AudioServer)
					.AddFunction("Flip", AssignerFunctionLocation.AudioServer)
					.AddFunction("AutoSuspend", AssignerFunctionLocation.AudioServer)
					.AddFunction("Latch.Default", AssignerFunctionLocation.AudioServer)
					.AddFunction("GroupSuspend", AssignerFunctionLocation.AudioServer)
					.AddFunction("AllRecord", AssignerFunctionLocation.AudioServer)
					.AddFunction("ToStart", AssignerFunctionLocation.AudioServer)
					.AddFunction("ToEnd", AssignerFunctionLocation.AudioServer)
					.AddFunction("Fill", AssignerFunctionLocation.AudioServer)
					.AddFunction("Prev", AssignerFunctionLocation.AudioServer)
					.AddFunction("Next", AssignerFunctionLocation.AudioServer)
					.AddFunction("GotoMarker1", AssignerFunctionLocation.AudioServer);
			}
		}
	}
}
