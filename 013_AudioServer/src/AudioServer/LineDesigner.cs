using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
	/// <summary>
	/// AssignerFunction for switching on/off the disabling of parameters that are not valid when a path has not yet been received from Spacemap.
	/// </summary>
	internal class LineDesigner : AssignerFunction
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">Name of the function.</param>
		/// <param name="group">Assigner group.</param>
		/// <param name="peripheralNumber">Peripheral number.</param>
		/// <param name="functionNumber">Function number.</param>
		/// <param name="legends">Names to display on the LEDs.</param>
		public LineDesigner(string name, AssignerRegularity group, int peripheralNumber, int functionNumber, string[] legends) : base(name, group, peripheralNumber, functionNumber, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red, true)
		{
			// The legends label the LED states of this on/off switch.
			AddLegends(legends);
		}

		/// <summary>
		/// Notifies any listeners of the new value received.
		/// </summary>
		public event EventHandler<SwitchValueEventArgs> lastPath;

		/// <summary>
		/// Handler for any new value received by the user programming the actuator, either by pressing a button or receiving a new value from soft control surface/GUI/OSC/MIDI etc.
		/// </summary>
		/// <param name="e">New value.</param>
		protected override void Input(ValueEventArgs e)
		{
			// Only switch values are forwarded. Any other value type is dropped, and this function
			// does not store a value of its own.
			if (e is SwitchValueEventArgs message)
			{
				lastPath?.Invoke(this, message);
				return;
			}
		}

		/// <summary>
		/// Update the state of the LED depending on whether we should disable it or not.
		/// </summary>
		/// <param name="shouldDisable">True if parameter should be disabled, false otherwise.</param>
		public void SearchProcess(bool shouldDisable)
		{
			// The LED shows the disable state: it is On when the parameters should be disabled and
			// Off when they should not. The red colour set in the constructor applies to the lit
			// state.
			SendToDisplays(shouldDisable ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}
	}
}
