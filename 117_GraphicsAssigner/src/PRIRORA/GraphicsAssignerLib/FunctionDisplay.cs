/*
 * Defines assigner functions whose displays are driven by other sources rather than by their own
 * input. The format functions look up a number in PathNumMapViewer, insert it into a format string
 * and resend the text when the map changes. The insert-effect and path-forwarding functions chain
 * two helper controls: the first follows a source function that reports a slot or a path, and each
 * report reassigns the second helper, whose display (and, for forwarding, prepare data) is passed
 * on to this function's displays. UpDownScrollFunction keeps a scroll position and derives linear
 * prepare data from an item count; LedOnOffFunction mirrors a switch on its LED;
 * SelectMasterFaderPathFunction remembers the master fader path and selects it on a press.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;

namespace PRIRORA.GraphicsAssignerLib
{
	#region Index Format
	/// <summary>
	/// Shows a caption made by inserting one number into a format string. The number is the index
	/// itself or, when a slave regularity is given, the index's display number in the path number
	/// map, which map change events keep current.
	/// </summary>
	public class IndexFormatDisplayFunction : AssignerFunction
	{
		public IndexFormatDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string format, AssignerRegularity slaveRegularity,
		    LedColourType baseColour = LedColourType.NotSet)
			: base(name, regularity, regular, index,
			       DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, baseColour, true)
		{
			AddLegends(legends);
			formatString = format;
			this.slaveRegularity = slaveRegularity;
			// The raw index is used as is unless a slave regularity replaces it with a mapped
			// number below.
			currentValue = index;
			if (slaveRegularity != AssignerRegularity.NotSet)
			{
				currentValue = PathNumMapViewer.TheViewer.GetDisplayNumber(slaveRegularity, index);
				// Only instances with a slave regularity subscribe, so only they follow later map
				// changes.
				PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
			}
			// A value of -1 is shown as a dash: with format "Ch {0}", -1 gives "Ch -" and 7 gives
			// "Ch 7".
			string dataValue = currentValue == -1 ? "-" : currentValue.ToString();
			string caption = string.Format(format, dataValue);
			// The base is given a null initial display, so the first caption is sent here.
			SendToDisplays(new TextValueEventArgs(caption));
		}

		private static readonly string[] legends = { "IFDF" };

		#region Private Methods
		/// <summary>
		/// Rereads the mapped number for this function's index when its slave regularity's map
		/// changes, and resends the caption only if the number differs.
		/// </summary>
		private void OnMapChanged(object source, AssignerRegularityEventArgs e)
		{
			// Map changes for other regularities do not affect this caption.
			if (e.Regularity != slaveRegularity)
				return;
			var newValue = PathNumMapViewer.TheViewer.GetDisplayNumber(slaveRegularity, Index);
			// An unchanged number sends nothing, so displays are not refreshed needlessly.
			if (newValue == currentValue)
				return;
			currentValue = newValue;
			var dataValue = currentValue == -1 ? "-" : currentValue.ToString();
			var caption = string.Format(formatString, dataValue);
			SendToDisplays(new TextValueEventArgs(caption));
		}

		#endregion // Private Methods

		#region Overridden Methods
		/// <summary>
		/// Input is ignored; the caption depends only on the format and the map.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}
		#endregion // Overridden Methods

		#region Private Fields
		private string formatString;
		private AssignerRegularity slaveRegularity;
		private Int32 currentValue;
		#endregion // Private Fields
	}
	#endregion // Index Format

	#region Regular Format
	/// <summary>
	/// Shows the display number of a regular within a path, formatted as text. The regular is fixed
	/// at construction or, in master mode, is reported later by a "FormatMaster" function through a
	/// helper control; the text is recomputed whenever the regular or the path's mapping changes.
	/// </summary>
	public class RegularFormatDisplayFunction : AssignerFunction
	{
		public RegularFormatDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string formatString, bool master)
			: base(name, regularity, regular, index,
			       DisplayAs.DisplayAsString, emptyText, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
			       LedColourType.NotSet, true)
		{
			this.formatString = formatString;
			// Master mode is used only when it is requested and a master regularity exists for
			// this regularity; otherwise the function falls back to its own regularity and
			// regular.
			var masterRegularity = AssignerRegularityHelper.GetMasterRegularity(regularity);
			if (master && masterRegularity != AssignerRegularity.NotSet)
			{
				path = masterRegularity;
				// The helper follows "FormatMaster" for this function's regularity and regular,
				// and its display changes supply the master regular.
				var helper = new AutoEventAssignerControl("MasterRegularCtl", AssignerRegularity.PerConsole, 0, 0);
				helper.DisplayChanged += MasterRegularDisplayChanged;
				Assigner.TheAssigner.AssignById(helper,
				                                new NetworkFunctionId("FormatMaster", regularity, regular, 0,
				                                                      AssignerFunctionLocation.Here));
			}
			else
			{
				path = regularity;
				// formatString and path are already set, so UpdateDisplay can run this early,
				// before the map subscription below.
				SetMasterRegular(regular);
			}
			// Any change in this path's number mapping reruns UpdateDisplay, even when the regular
			// stays the same.
			PathNumMapViewer.TheViewer.GetMapViewerControl(path).ValueChanged += MapViewerValueChanged;
		}

		/// <summary>
		/// One shared empty caption serves as the initial display and as the display whenever there
		/// is no number.
		/// </summary>
		private static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

		#region Private Methods
		private void MasterRegularDisplayChanged(object source, ValueEventArgs e)
		{
			// Only nullable integers are accepted; a null value means no regular, so UpdateDisplay
			// clears the display.
			var regular = e as NullableIntValueEventArgs;
			if (regular != null)
			{
				SetMasterRegular(regular.NullableIntValue);
				return;
			}
			// Any other argument type raises an assertion and leaves the display unchanged.
			PriroraAssert.Assert(false, "RegularFormatDisplayFunction.MasterRegularDisplayChanged received unsupported args " + e.GetType());
		}

		private void SetMasterRegular(Int32? regular)
		{
			masterRegular = regular;
			UpdateDisplay();
		}

		private void MapViewerValueChanged(object sender, EventArgs eventArgs)
		{
			UpdateDisplay();
		}

		/// <summary>
		/// Gets the mapped number for the current regular and sends it only when it changes, for
		/// example format "Bus {0}" with mapped number 3 sends "Bus 3".
		/// </summary>
		private void UpdateDisplay()
		{
			Int32 newValue;
			if (masterRegular.HasValue)
			{
				newValue = PathNumMapViewer.TheViewer.GetDisplayNumber(path, masterRegular.Value);
			}
			else
			{
				// A missing regular is treated like an unmapped one, so both show the empty
				// caption.
				newValue = -1;
			}
			// currentValue starts at -1, matching the empty initial display, so an update that
			// still has no number sends nothing.
			if (newValue == currentValue)
				return;
			currentValue = newValue;
			if (currentValue != -1)
			{
				SendToDisplays(new TextValueEventArgs(string.Format(formatString, currentValue)));
			}
			else
			{
				SendToDisplays(emptyText);
			}
		}
		#endregion // Private Methods

		#region Overridden Methods
		protected override void Input(ValueEventArgs e)
		{
		}
		#endregion // Overridden Methods

		#region Private Fields
		private Int32? masterRegular;
		/// <summary>
		/// Kept equal to the last number sent; -1 matches the empty initial display.
		/// </summary>
		private Int32 currentValue = -1;
		private readonly string formatString;
		private readonly AssignerRegularity path;
		#endregion // Private Fields
	}
	#endregion // Regular Format

	#region Insert Effect Type
	/// <summary>
	/// Shows the content of the effects rack slot linked to an insert. displayHelper follows the
	/// insert's slot id; each id reassigns rackHelper to that slot's content function, and its
	/// content is forwarded to this function's displays.
	/// </summary>
	public class InsertEffectTypeFunction : AssignerFunction
	{
		public InsertEffectTypeFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string insert)
			: base(name, regularity, regular, index,
			       DisplayAs.DisplayAsEffectsRackSlotContent, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
			       LedColourType.NotSet, true)
		{
			// With a null or empty insert no helper is created or subscribed, so the function
			// keeps its null initial display.
			if (string.IsNullOrEmpty(insert))
				return;
			displayHelper = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
			displayHelper.DisplayChanged += InsertSlotId;
			rackHelper = new AutoEventAssignerControl(name + "_Rack_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
			rackHelper.DisplayChanged += RackContents;
			// The source function name is the insert text appended, e.g. insert "A" gives
			// "InsertRackSlotA".
			var functionName = "InsertRackSlot" + insert;
			Assigner.TheAssigner.AssignById(displayHelper,
			                                new NetworkFunctionId(functionName, regularity, regular, 0,
			                                                      AssignerFunctionLocation.Here));
		}

		/// <summary>
		/// Shared description of an empty slot: no rack type, zero numbers, no regularities, empty
		/// lists and an empty name.
		/// </summary>
		private static readonly EffectsRackSlotContentValueEventArgs vacantRackSlot =
			new EffectsRackSlotContentValueEventArgs(EffectsRackType.NoType, 0, 0, AssignerRegularity.NotSet, 0, AssignerRegularity.NotSet, new List<Int32>(), 0.0, string.Empty, new string[0]);

		#region Private Methods
		/// <summary>
		/// A slot id with a set regularity points rackHelper at that slot's "FXRackSlotContent",
		/// whose content then arrives through RackContents. Without one, rackHelper is assigned to
		/// "No Function" and the vacant slot is sent here because no content will arrive. Other
		/// argument types are ignored.
		/// </summary>
		private void InsertSlotId(object source, ValueEventArgs e)
		{
			var rackSlotId = e as EffectsRackSlotIdValueEventArgs;
			if (rackSlotId != null)
			{
				if (rackSlotId.Regularity != AssignerRegularity.NotSet)
				{
					Assigner.TheAssigner.AssignById(rackHelper,
					                                new NetworkFunctionId("FXRackSlotContent", rackSlotId.Regularity,
					                                                      rackSlotId.Regular, 0,
					                                                      AssignerFunctionLocation.Here));
				}
				else
				{
					// Moving rackHelper off the previous slot stops that slot's content from being
					// forwarded.
					Assigner.TheAssigner.AssignById(rackHelper,
					                                new NetworkFunctionId("No Function", AssignerRegularity.NotSet, 0,
					                                                      0, AssignerFunctionLocation.Here));
					SendToDisplays(vacantRackSlot);
				}
			}
		}

		/// <summary>
		/// Only slot content arguments reach the displays; other updates from the helper are
		/// dropped.
		/// </summary>
		private void RackContents(object source, ValueEventArgs e)
		{
			if (e is EffectsRackSlotContentValueEventArgs)
				SendToDisplays(e);
		}
		#endregion // Private Methods

		#region Overridden Methods
		protected override void Input(ValueEventArgs e)
		{
		}
		#endregion // Overridden Methods

		#region Private Fields
		/// <summary>
		/// Both helpers stay null when the insert text is null or empty.
		/// </summary>
		private AutoEventAssignerControl displayHelper;
		private readonly AutoEventAssignerControl rackHelper;
		#endregion // Private Fields
	}
	#endregion

	#region InsertEffectDspDeallocatedStatus
	/// <summary>
	/// Shows, as a switch LED, the "DSPDeallocated" state of the effects rack slot linked to an
	/// insert, using the same two-helper chain as InsertEffectTypeFunction.
	/// </summary>
	public class InsertEffectDspDeallocatedStatusFunction : AssignerFunction
	{
		public InsertEffectDspDeallocatedStatusFunction(string name, AssignerRegularity regularity, Int32 regular,
		                                                Int32 index, string insert)
			: base(name, regularity, regular, index,
			       DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
			       LedColourType.NotSet, true)
		{
			// With a null or empty insert no helpers are created, so the LED keeps its null
			// initial display.
			if (string.IsNullOrEmpty(insert))
				return;
			displayHelper = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
			displayHelper.DisplayChanged += InsertSlotId;
			rackHelper = new AutoEventAssignerControl(name + "_Rack_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
			rackHelper.DisplayChanged += RackContents;
			var functionName = "InsertRackSlot" + insert;
			Assigner.TheAssigner.AssignById(displayHelper,
			                                new NetworkFunctionId(functionName, regularity, regular, 0,
			                                                      AssignerFunctionLocation.Here));
		}

		/// <summary>
		/// A vacant slot is shown as an unlit LED.
		/// </summary>
		private static readonly LedValueEventArgs vacantRackSlot =
			LedValueEventArgs.Off;

		#region Private Methods
		/// <summary>
		/// A set regularity links rackHelper to that slot's "DSPDeallocated" function; otherwise
		/// rackHelper is assigned to "No Function" and the LED is turned off here.
		/// </summary>
		private void InsertSlotId(object source, ValueEventArgs e)
		{
			var rackSlotId = e as EffectsRackSlotIdValueEventArgs;
			if (rackSlotId != null)
			{
				if (rackSlotId.Regularity != AssignerRegularity.NotSet)
				{
					Assigner.TheAssigner.AssignById(rackHelper,
					                                new NetworkFunctionId("DSPDeallocated", rackSlotId.Regularity,
					                                                      rackSlotId.Regular, 0,
					                                                      AssignerFunctionLocation.Here));
				}
				else
				{
					Assigner.TheAssigner.AssignById(rackHelper,
					                                new NetworkFunctionId("No Function", AssignerRegularity.NotSet, 0,
					                                                      0, AssignerFunctionLocation.Here));
					SendToDisplays(vacantRackSlot);
				}
			}
		}

		/// <summary>
		/// Only LED values are forwarded; other argument types from the helper are dropped.
		/// </summary>
		private void RackContents(object source, ValueEventArgs e)
		{
			if (e is LedValueEventArgs)
				SendToDisplays(e);
		}
		#endregion // Private Methods

		#region Overridden Methods
		protected override void Input(ValueEventArgs e)
		{
		}
		#endregion // Overridden Methods

		#region Private Fields
		private AutoEventAssignerControl displayHelper;
		private readonly AutoEventAssignerControl rackHelper;
		#endregion // Private Fields
	}
	#endregion

	#region Up Down Scroll Function

	/// <summary>
	/// Similar to ScrollFunction but is only concerned with the current position.
	///
	/// Scrolling is horizontal.
	///
	/// The item range is set as a different property.
	/// </summary>
	public class UpDownScrollFunction : AssignerFunction
	{
		#region Constructor
		/// <summary>
		/// The displays start at InitialValue (0.0) until a position is input.
		/// </summary>
		public UpDownScrollFunction(string name, Int32 regular,
			    AssignerRegularity regularity, Int32 index)
			: base(name, regularity, regular, index,
			       DisplayAs.DisplayAsReal, new RealValueEventArgs(InitialValue),
			       InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
			       LedColourType.NotSet, true)
		{
			AddLegends(legends);
		}

		private static readonly string[] legends = { "Scrl", "Scroll" };
		#endregion // Constructor

		#region Public Fields
		/// <summary>
		/// Full travel that is spread across all scrolled items in CollatePrepareData.
		/// </summary>
		public const Double PositionRange = 10.0;
		public const Double InitialValue = 0.0;
		#endregion  // Public Fields

		#region Public Properties

		#region ItemRange
		/// <summary>
		/// Stays 0 until SetScrolledItemCount is called.
		/// </summary>
		public Double ScrolledItemCount { get; private set; }
		#endregion // ItemRange

		#endregion // Public Properties

		#region Overridden Methods

		/// <summary>
		/// Stores the position sent to this function and forwards it to the displays.
		/// </summary>
		/// <param name="e">The data to interpret.</param>
		protected override void Input(ValueEventArgs e)
		{
			var realValue = e as RealValueEventArgs;
			if (realValue != null)
			{
				// Input positions are stored without clamping; only SetScrolledItemCount pulls a
				// position back.
				position = realValue.RealValue;
				SendToDisplays(e);
			}
		}

		/// <summary>
		/// Builds linear prepare data spanning 0 to ScrolledItemCount. With 20 items,
		/// TravelMultiplier is 10 / 20 = 0.5 and travel and scale both run from 0 to 20. With 0
		/// items the division is skipped, the multiplier keeps its earlier value and the range
		/// collapses to 0 to 0.
		/// </summary>
		protected override void CollatePrepareData()
		{
			if (PrepareData == null)
				PrepareData = new RealPrepareEventArgs();
			var realPrepare = (RealPrepareEventArgs) PrepareData;
			if (ScrolledItemCount != 0)
				realPrepare.TravelMultiplier = PositionRange / (ScrolledItemCount);
			realPrepare.MappingScale = ScaleType.Linear;
			realPrepare.TravelMin = realPrepare.ScaledMin = 0.0;
			realPrepare.TravelMax = realPrepare.ScaledMax = ScrolledItemCount;
			// The base runs last so it sees the values set above.
			base.CollatePrepareData();
		}

		#endregion // Overridden Methods

		/// <summary>
		/// This sets the number of items in the ScrollFunction that is being driven. Obviously the rate at which the scroller can scroller and the number of items displayed
		/// must be set by the client code as it is dependent on the number of controls available. A position beyond the item count is moved back to it.
		/// </summary>
		/// <param name="itemCount">The number of items in the scroller control</param>
		public void SetScrolledItemCount(Double itemCount)
		{
			ScrolledItemCount = itemCount;
			// Example: position 15 with a new count of 10 re-prepares without a display, sets the
			// position to 10 and sends 10 explicitly; position 5 with count 10 only re-prepares.
			if (position > itemCount)
			{
				PrepareAgainNoDisplay();
				position = ScrolledItemCount;
				SendToDisplays(new RealValueEventArgs(position));
			}
			else
			{
				PrepareAgain();
			}
		}

		#region Private Fields
		/// <summary>
		/// Starts at 0, matching InitialValue.
		/// </summary>
		private Double position;
		#endregion // Private Fields
	}
	#endregion

	#region Led OnOff Function OBSOLETE

	/// <summary>
	/// Lights its LED while a switch is held, on for a press and off for a release.
	/// </summary>
	public class LedOnOffFunction : AssignerFunction
	{
						#region Constructor
		/// <summary>
		/// Construct an OnOff function.
		/// </summary>
		/// <param name="name">The function name.</param>
		/// <param name="regular">The regular id.</param>
		/// <param name="regularity">The regularity.</param>
		/// <param name="index">The index.</param>
		/// <param name="legends">Optional legends for the function.</param>
		public LedOnOffFunction(string name, Int32 regular, AssignerRegularity regularity, Int32 index, string[] legends = null)
			: base(name, regularity, regular, index,
			       DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			// With no legends, none are added.
			if (legends != null)
			{
				AddLegends(legends);
			}
		}
		#endregion // Constructor

		#region Overridden Methods
		/// <summary>
		/// Method to support operation depending on the switch position.
		/// </summary>
		/// <param name="e">Manner of operation.</param>
		protected override void Input(ValueEventArgs e)
		{
			// Switch events other than press and release, and non-switch arguments, leave the LED
			// unchanged.
			var switchRxd = e as SwitchValueEventArgs;
			if (switchRxd != null)
			{
				if (switchRxd.SwitchValue == SwitchEventType.Press)
					SendToDisplays(LedValueEventArgs.On);
				else
				if (switchRxd.SwitchValue == SwitchEventType.Release)
					SendToDisplays(LedValueEventArgs.Off);
			}
		}
		#endregion // Overridden Methods
	}

	#endregion

	#region PathForwardingDisplayFunction
	/// <summary>
	/// Function used to forward the name/levels display (or similar) of whatever path has been assigned to the corresponding
	/// master function.
	/// </summary>
	public class PathForwardingDisplayFunction : DisableableAssignerFunction
	{
		/// <summary>
		/// connectHelper follows the forwarding function (per console, front panel), whose display
		/// reports a path. Each report reassigns actuallHelper to functionName on that path at the
		/// audio server, and actuallHelper's display and prepare changes are passed on. The
		/// handlers are attached before the connection is queued, so the first report goes to them.
		/// </summary>
		public PathForwardingDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string forwardingFunctionName, string functionName, DisplayAs displayAs)
			: base(name, regularity, regular, index,
			       displayAs, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown)
		{
			this.functionName = functionName;
			this.forwardingFunctionName = forwardingFunctionName;
			connectHelper = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
			connectHelper.DisplayChanged += MasterPathDisplayChanged;
			actuallHelper = new AutoEventAssignerControl(name + "_Meter_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
			actuallHelper.PrepareChanged += PrepareHelperOnPrepareChanged;
			actuallHelper.DisplayChanged += ForwardDisplayToHelper;
			// ReSharper disable once UnusedVariable -- variable name chosen to indicate type of task
			var unused = ThreadPool.QueueUserWorkItem((state) => ConnectMasterFunction());
		}

		/// <summary>
		/// One trace source serves all instances.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("PathForwardingDisplayFunction");

		#region Private Methods
		private void ConnectMasterFunction(object state = null)
		{
			/* Runs as a separate task so that construction of this function does not depend on the availability of
			 * the Assigner.
			 */
			try
			{
				// The thread's debug name is set only for this work item and is cleared in
				// finally, even when the assignment throws.
				ThreadManager.AddAndSetDebugName("FunctionConnect");
				Assigner.TheAssigner.AssignById(connectHelper,
				                                new NetworkFunctionId(forwardingFunctionName, AssignerRegularity.PerConsole, 0, 0,
				                                                      AssignerFunctionLocation.FrontPanel));
			}
			catch (Exception e)
			{
				// Failures are logged and not rethrown, so connectHelper remains unassigned and
				// nothing is forwarded.
				trace.TraceEvent(TraceEventType.Error, 0, "PathForwardingDisplayFunction: {0}", e);
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		/// <summary>
		/// A report of a set regularity that RegularityValid accepts, e.g. regular 5, links
		/// actuallHelper to functionName for that regularity and regular 5. A NotSet or rejected
		/// regularity assigns "No Function", so no display is forwarded for that path.
		/// </summary>
		private void MasterPathDisplayChanged(object source, ValueEventArgs e)
		{
			var regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
			if (regularityRegularValueEventArgs.Regularity != AssignerRegularity.NotSet)
			{
				if (RegularityValid(regularityRegularValueEventArgs.Regularity))
					Assigner.TheAssigner.AssignById(actuallHelper,
					                                new NetworkFunctionId(functionName, regularityRegularValueEventArgs.Regularity,
					                                                      regularityRegularValueEventArgs.Regular, 0,
					                                                      AssignerFunctionLocation.AudioServer));
				else
					Assigner.TheAssigner.AssignByName(actuallHelper, "No Function", AssignerRegularity.NotSet, 0, 0);
			}
			else
			{
				Assigner.TheAssigner.AssignByName(actuallHelper, "No Function", AssignerRegularity.NotSet, 0, 0);
			}
		}

		/// <summary>
		/// Displays from the followed path are passed through unchanged.
		/// </summary>
		private void ForwardDisplayToHelper(object sender, ValueEventArgs e)
		{
			SendToDisplays(e);
		}

		/// <summary>
		/// Stores a clone of the helper's prepare data instead of its instance, then prepares the
		/// controls without a display call, since displays come separately through
		/// ForwardDisplayToHelper.
		/// </summary>
		private void PrepareHelperOnPrepareChanged(object sender, PrepareEventArgs e)
		{
			PrepareData = (PrepareEventArgs) e.Clone();
			PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
		}
		#endregion // Private Methods

		#region Overridden Methods
		protected override void Input(ValueEventArgs e)
		{
		}
		/// <summary>
		/// Override and implement this method to reduce the range of regularities displayed by this function.
		/// </summary>
		/// <param name="regularity">The regularity in question</param>
		/// <returns>false if function should not display; otherwise true.</returns>
		protected virtual bool RegularityValid(AssignerRegularity regularity)
		{
			return true;
		}
		#endregion // Overridden Methods

		#region Private Fields
		private string functionName;
		private string forwardingFunctionName;
		private readonly AutoEventAssignerControl connectHelper;
		private readonly AutoEventAssignerControl actuallHelper;
		#endregion // Private Fields
	}
	#endregion // PathForwardingDisplayFunction

	#region MeterPathForwardingDisplayFunction
	/// <summary>
	/// Like PathForwardingDisplayFunction but only passes through paths that have a meter.
	/// </summary>
	public class MeterPathForwardingDisplayFunction : PathForwardingDisplayFunction
	{
		/// <summary>
		/// Always follows the "Meter" function and shows it as a meter.
		/// </summary>
		public MeterPathForwardingDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string forwardingFunctionName)
			: base(name, regularity, regular, index, forwardingFunctionName, "Meter", DisplayAs.DisplayAsMeter)
		{
		}

		/// <summary>
		/// Paths without a meter are rejected, so actuallHelper is assigned "No Function" for them.
		/// </summary>
		protected override bool RegularityValid(AssignerRegularity regularity)
		{
			return PathRegularityConfig.HasMeter(regularity, true);
		}
	}
	#endregion // MeterPathForwardingDisplayFunction

	#region AutomixPathForwardingDisplayFunction

	/// <summary>
	/// Like PathForwardingDisplayFunction but only passes through paths that have automix.
	/// </summary>
	public class AutomixPathForwardingDisplayFunction : PathForwardingDisplayFunction
	{
		#region Constructors

		public AutomixPathForwardingDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		                                            Int32 index, string forwardingFunctionName, string functionName, DisplayAs displayAs)
			: base(name, regularity, regular, index, forwardingFunctionName, functionName, displayAs)
		{
		}

		#endregion // Constructors

		#region Overridden Methods

		/// <summary>
		/// Paths without automix are rejected.
		/// </summary>
		protected override bool RegularityValid(AssignerRegularity regularity)
		{
			return PathRegularityConfig.HasAutoMix(regularity);
		}
		#endregion // Overridden Methods
	}
	#endregion // AutomixPathForwardingDisplayFunction

	#region FaderPathForwardingDisplayFunction

	/// <summary>
	/// Like PathForwardingDisplayFunction but only passes through paths that have a fader.
	/// </summary>
	public class FaderPathForwardingDisplayFunction : PathForwardingDisplayFunction
	{
		#region Constructors

		public FaderPathForwardingDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		                                           Int32 index, string forwardingFunctionName, string functionName, DisplayAs displayAs)
			: base(name, regularity, regular, index, forwardingFunctionName, functionName, displayAs)
		{
		}

		#endregion // Constructors

		#region Overridden Methods

		/// <summary>
		/// Paths without a fader are rejected.
		/// </summary>
		protected override bool RegularityValid(AssignerRegularity regularity)
		{
			return PathRegularityConfig.HasFader(regularity);
		}
		#endregion // Overridden Methods
	}
	#endregion // FaderPathForwardingDisplayFunction

	#region DynamicsForwardingDisplayFunction

	/// <summary>
	/// Like PathForwardingDisplayFunction but only passes through paths that have dynamics.
	/// </summary>
	public class DynamicsForwardingDisplayFunction : PathForwardingDisplayFunction
	{
		#region Constructors

		public DynamicsForwardingDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		                                         Int32 index, string forwardingFunctionName, string functionName, DisplayAs displayAs)
			: base(name, regularity, regular, index, forwardingFunctionName, functionName, displayAs)
		{
		}

		#endregion // Constructors

		#region Overridden Methods

		/// <summary>
		/// Paths without dynamics are rejected.
		/// </summary>
		protected override bool RegularityValid(AssignerRegularity regularity)
		{
			return PathRegularityConfig.HasDynamics(regularity);
		}
		#endregion // Overridden Methods
	}
	#endregion // DynamicsForwardingDisplayFunction

	#region PathLiveForwardingDisplayFunction

	/// <summary>
	/// Like PathForwardingDisplayFunction but only passes through paths that have pathlive.
	/// </summary>
	public class PathLiveForwardingDisplayFunction : PathForwardingDisplayFunction
	{
		#region Constructors

		public PathLiveForwardingDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string forwardingFunctionName, string functionName, DisplayAs displayAs)
			: base(name, regularity, regular, index, forwardingFunctionName, functionName, displayAs)
		{
		}

		#endregion // Constructors

		#region Overridden Methods

		/// <summary>
		/// Paths without a path-live indicator are rejected.
		/// </summary>
		protected override bool RegularityValid(AssignerRegularity regularity)
		{
			return PathRegularityConfig.HasPathLiveIndicator(regularity);
		}
		#endregion // Overridden Methods
	}
	#endregion // PathLiveForwardingDisplayFunction

	#region MasterMeterDisplayFunction

	/// <summary>
	/// Adds no behaviour to MeterPathForwardingDisplayFunction; it differs only as a type.
	/// </summary>
	public class MasterMeterDisplayFunction : MeterPathForwardingDisplayFunction
	{
		public MasterMeterDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string forwardingFunctionName)
			: base(name, regularity, regular, index, forwardingFunctionName)
		{
		}
	}
	#endregion // MasterMeterDisplayFunction

	#region FocusMeterDisplayFunction

	/// <summary>
	/// Adds no behaviour to MeterPathForwardingDisplayFunction; it differs only as a type.
	/// </summary>
	public class FocusMeterDisplayFunction : MeterPathForwardingDisplayFunction
	{

		public FocusMeterDisplayFunction(string name, AssignerRegularity regularity, Int32 regular,
		    Int32 index, string forwardingFunctionName)
			: base(name, regularity, regular, index, forwardingFunctionName)
		{
		}
	}
	#endregion // FocusMeterDisplayFunction

	#region SelectMasterFaderPathFunction
	/// <summary>
	/// Implement SelectMasterFader button on desks
	/// </summary>
	public class SelectMasterFaderPathFunction : AssignerFunction
	{
		/// <summary>
		/// The helper follows "MasterFaderPath" (per console, front panel) and records the path it
		/// reports; a press then selects that path.
		/// </summary>
		public SelectMasterFaderPathFunction(string name, AssignerRegularity regularity, Int32 regular, Int32 index = 0)
			: base(name, regularity, regular, index,
			       DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
			       LedColourType.NotSet, true)
		{
			var helper = new EventAssignerControl("SelectMasterFaderPathFn.Helper",
			                                      regularity, regular, index);
			helper.DisplayChanged += MasterFaderPathDisplayChanged;
			Assigner.TheAssigner.AssignById(helper,
			                                new NetworkFunctionId("MasterFaderPath", AssignerRegularity.PerConsole, 0, 0,
			                                                      AssignerFunctionLocation.FrontPanel));
		}

		private void MasterFaderPathDisplayChanged(object source, ValueEventArgs e)
		{
			var regularity = e as RegularityRegularValueEventArgs;
			if (regularity == null)
				return;
			// The latest reported path replaces the stored one; a NotSet regularity disables
			// presses until another path is reported.
			masterRegular = regularity.Regular;
			masterRegularity = regularity.Regularity;
		}

		#region Overridden Methods
		protected override void Input(ValueEventArgs e)
		{
			var switchRxd = e as SwitchValueEventArgs;
			// Releases and other events are ignored, as are presses while the stored regularity is
			// NotSet.
			if (switchRxd == null || switchRxd.SwitchValue != SwitchEventType.Press || masterRegularity == AssignerRegularity.NotSet)
				return;
			var isSelectedFunction = MasterSelectedPathBlock.GetBlock().GetIsSelectedFunction(masterRegularity, masterRegular);
			// Selects the stored path through that path's is-selected function in the master
			// selected path block.
			isSelectedFunction.InputSelect(true);
		}
		#endregion // Overridden Methods

		#region Private Fields
		/// <summary>
		/// Written by the helper's display handler and read by Input.
		/// </summary>
		private Int32 masterRegular;
		private AssignerRegularity masterRegularity;
		#endregion // Private Fields

	}
	#endregion // SelectMasterFaderPathFunction
}
