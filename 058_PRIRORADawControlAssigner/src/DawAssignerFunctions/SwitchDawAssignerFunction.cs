namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
	/// <summary>
	/// Switch variant of the lit-switch base with shift-with-momentary on and momentary switches
	/// off.
	/// </summary>
	public class SwitchDawAssignerFunction : SwitchLedDawAssignerFunction
	{
		/// <summary>
		/// Both port flags default false; lightWhilstPressed defaults true.
		/// </summary>
		public SwitchDawAssignerFunction(NetworkTypes.FunctionId functionId, string[] legends, DawControlMessage dawControlMessage, bool sendOnAllPorts = false, bool sendOnFirstPort = false, bool lightWhilstPressed = true) :
			base(functionId, legends, dawControlMessage, sendOnAllPorts, sendOnFirstPort, shiftWithMomentary:true, momentarySwitches:false, lightWhilstPressed)
		{ }
	}
}
