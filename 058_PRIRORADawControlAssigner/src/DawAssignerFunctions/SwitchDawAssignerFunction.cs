namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
	/// <summary>
	/// Switch variant of the lit-switch base that sends to the DAW and takes nothing back; the
	/// port flags choose the outgoing port behaviour.
	/// </summary>
	public class SwitchDawAssignerFunction : SwitchLedDawAssignerFunction
	{
		/// <summary>
		/// Both port flags default false; lightWhilstPressed defaults true.
		/// </summary>
		public SwitchDawAssignerFunction(NetworkTypes.FunctionId functionId, string[] legends, DawControlMessage dawControlMessage, bool sendOnAllPorts = false, bool sendOnFirstPort = false, bool lightWhilstPressed = true) :
			base(functionId, legends, dawControlMessage, true, false, lightWhilstPressed,
				sendOnAllPorts ? OutgoingMessagePortBehaviour.SendOnAllPorts : sendOnFirstPort ? OutgoingMessagePortBehaviour.SendOnFirstPort : (OutgoingMessagePortBehaviour?)null)
		{ }
	}
}
