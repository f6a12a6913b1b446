using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
	/// <summary>
	/// Represents a single BusSelectSwitchFunction. These functions are
	/// useful for choosing a mode among a range, such as selecting between "GROUP MODE " and
	/// "LAYER MODE" in the MosaicEngine. Only one BusSelectSwitchFunction in a group can be
	/// selected at any given time.
	/// 
	/// The usual use for this type of BusSelectSwitchFunction is:
	/// | MODE SELECT LAYER MODE |
	/// In this case the group is MODE SELECT with the big width of the bezel indicating
	/// that this function displays a group prepare. LAYER MODE is the name of this function. When
	/// this BusSelectSwitchFunction is selected the state of the LED is True. When a different
	/// function in the group is selected this BusSelectSwitchFunction will set it's local LED state
	/// to False. However the LED will only switch off when output is rerouted. This is
	/// important for GROUP MODE SELECT -> LAYER MODE  GROUP MODE group(i.e GROUP MODE SELECT
	/// is a separate bezel from LAYER MODE). This way when the user has selected LAYER MODE
	/// the LED above GROUP MODE SELECT will be on. If the user then presses GROUP MODE select
	/// this LED will only turn off when the router switches it off.
	/// </summary>
	internal class ControlLoaderDatabaseEditor : AssignerFunction
	{
		/// <summary>
		/// Shared by every switch of the group; selection state lives there, not in this instance.
		/// </summary>
		private readonly BusSelectFunction busSelectFunction;

		/// <summary>
		/// Creates a new ControlLoaderDatabaseEditor
		/// </summary>
		public ControlLoaderDatabaseEditor(string name,
			AssignerRegularity regularity, int regular,
			int index,
			BusSelectFunction busSelect)
			: base(name, regularity, regular, index,
			DisplayAs.Led,
				LedValueEventArgs.Off, // It should be off by default unless a Bus Select Layer
												// is selected
			InputValidity.Valid,
			OutputValidity.Valid,
			DisplayUnits.None,
			LedColourType.Colour1, true)
		{
			// The static legends array is initialised before any instance is constructed, so it is
			// already filled here.
			AddLegends(legends);
			this.busSelectFunction = busSelect;
		}


		private static readonly SeverityTraceSource trace
			= new SeverityTraceSource("BusSelectSwitchFunction");

		private static readonly string[] legends =
			new[] { "Sel" };


		/// <summary>
		/// Handles input from the controller; a press selects this function in the bus select group.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			// Whenever the toggle switch in the face panel is pressed we receive two
			// events. The first one contains SwitchEventType.On and the second
			// SwitchEventType.Off. Since the target of hardware BusSelectSwitchFunction is to
			// only generate one press we ignore any off events.
			SwitchValueEventArgs switchValueEventArgs = e as SwitchValueEventArgs;
			// A non-switch value is traced as an error and dropped, so no selection change
			// happens.
			if (switchValueEventArgs == null)
			{
				// Should not be possible
				trace.TraceEvent(TraceEventType.Error,
					0, "Input() received unsupported value {0}.", e);
			}
			else if (switchValueEventArgs.SwitchValue == SwitchEventType.KeyboardKeyDown ||
				switchValueEventArgs.SwitchValue == SwitchEventType.On)
			{
				// The group function owns the single selection, so a press only requests it here;
				// the LED follows later through OrderAction, not from this call.
				this.busSelectFunction.SetValue(new RegularityRegularValueEventArgs(
					this.Regularity, this.Regular), false, FunctionNewValueOrigin.Uncached);
			}
		}

		/// <summary>
		/// Response to an ordered action
		/// </summary>
		public void OrderAction()
		{
			// Compares both regularity and regular; a switch with the same regular under another
			// regularity stays off.
			RegularityRegularValueEventArgs selection = this.busSelectFunction.CurrentSelection;
			LedValueEventArgs leval =
				(selection.Regularity == this.Regularity && selection.Regular == this.Regular)
				? LedValueEventArgs.On : LedValueEventArgs.Off;
			// Sends Off as well as On, so every switch in the group must get OrderAction after a
			// change for only one LED to stay lit.
			this.SendToDisplays(leval);
		}
	}
}
