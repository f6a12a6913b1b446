/*
 * Defines a family of assigner functions, each derived from AssignerFunction. Each overrides Input
 * to react to values arriving from a control, and calls SendToDisplays to push LED, real or text
 * values back out. Several classes create helper AutoEventAssignerControl or EventAssignerControl
 * objects, subscribe to their DisplayChanged or PrepareChanged events, and then bind them by name
 * through Assigner.TheAssigner, so another function's output drives this one. VectorAttribute
 * chains two such helpers: a path function picks the regularity and index at which a second
 * function is bound and relayed, and its subclasses differ only in the LoadAddin test.
 * Per-instance fields such as the last value, a toggle flag or a cached fader target carry state
 * between these event handlers and Input.
 */
using System;
using System.Collections.Generic;

namespace GraphicsAssigner
{
	/// <summary>
	/// Real-valued function whose travel and scaled range both run from 0 to ScrolledItemCount.
	/// Input records and echoes incoming values, and ViewMethod resizes the range and pulls the
	/// current value back inside it when it no longer fits.
	/// </summary>
	public class DeviceSet : PRIRORA.AssignerLib.AssignerFunction
	{
		/// <summary>
		/// The regularity and the second integer reach the base in swapped order relative to this
		/// constructor's parameters: activeManager goes second and syncObjectCache third. The
		/// initial display value is a real 0.0.
		/// </summary>
		public DeviceSet (string nextPropStore, int syncObjectCache, PRIRORA.NetworkTypes.AssignerRegularity activeManager, int wrapperDisposed)
			: base (nextPropStore, activeManager, syncObjectCache, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)22, new PRIRORA.NetworkTypes.RealValueEventArgs(0.0), PRIRORA.NetworkTypes.InputValidity.TwoWay, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
			// Registers both a short and a long legend text.
			AddLegend("Scrl");
			AddLegend("Scroll");
		}

		/// <summary>
		/// Numerator for TravelMultiplier in CollatePrepareData; with ScrolledItemCount 20 the
		/// multiplier is 10.0 / 20 = 0.5.
		/// </summary>
		public const double filterHeader = 10.0;
		public const double lockSet = 0.0;

		/// <summary>
		/// Latest real value, taken from Input or from the clamp in ViewMethod; ViewMethod compares
		/// it with a new item count to decide whether it is still in range.
		/// </summary>
		private double lastValue;

		/// <summary>
		/// Upper end of both ranges; it is 0.0 until ViewMethod first sets it.
		/// </summary>
		private double scrolledItemCount;
		public double ScrolledItemCount
		{
			get { return scrolledItemCount; }
			private set { scrolledItemCount = value; }
		}

		/// <summary>
		/// Only RealValueEventArgs are handled, and any other value type is dropped without an
		/// echo. The value is stored before it is sent so that ViewMethod can compare against it
		/// later.
		/// </summary>
		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			if(e is PRIRORA.NetworkTypes.RealValueEventArgs)
			{
				lastValue = ((PRIRORA.NetworkTypes.RealValueEventArgs) e).RealValue;
				SendToDisplays(e);
			}
		}

		/// <summary>
		/// Builds prepare data for a linear range from 0 to ScrolledItemCount and lets the base
		/// class finish. The prepare object is created on the first call and reused afterwards, so
		/// fields not set here keep earlier values.
		/// </summary>
		protected override void CollatePrepareData()
		{
			if(PrepareData == null)
			{
				PrepareData = new PRIRORA.NetworkTypes.RealPrepareEventArgs();
			}
			var prepareArg = (PRIRORA.NetworkTypes.RealPrepareEventArgs)PrepareData;
			// Skipped when the count is zero, to avoid dividing by zero; TravelMultiplier then
			// keeps whatever value the reused prepare object already held.
			if(ScrolledItemCount != 0)
			{
				prepareArg.TravelMultiplier = filterHeader / ScrolledItemCount;
			}
			prepareArg.MappingScale = PRIRORA.NetworkTypes.ScaleType.ScaleLinear;
			prepareArg.TravelMin = prepareArg.ScaledMin = 0.0;
			prepareArg.TravelMax = prepareArg.ScaledMax = ScrolledItemCount;
			base.CollatePrepareData();
		}
		/// <summary>
		/// Sets a new item count and re-prepares. Example: with lastValue 8 and a new count of 12,
		/// 8 &lt;= 12, so PrepareAgain runs and the value is untouched. With a new count of 5,
		/// PrepareAgainNoDisplay runs, lastValue becomes 5, and 5.0 is sent to the displays.
		/// </summary>
		public void ViewMethod(double nextPropStore)
		{
			ScrolledItemCount = nextPropStore;
			if(lastValue <= nextPropStore)
			{
				PrepareAgain();
			}
			else
			{
				// Re-prepares without display output, because the clamped value is sent explicitly
				// just after.
				PrepareAgainNoDisplay();
				lastValue = ScrolledItemCount;
				SendToDisplays(new PRIRORA.NetworkTypes.RealValueEventArgs(lastValue));
			}
		}
	}
	/// <summary>
	/// Momentary LED function: the LED is on while a switch is held pressed and goes off on
	/// release. It starts with the LED off, and legends are added only when an array is supplied.
	/// </summary>
	public class TemplateType : PRIRORA.AssignerLib.AssignerFunction
	{
		public TemplateType (string nextPropStore, int syncObjectCache, PRIRORA.NetworkTypes.AssignerRegularity activeManager, int wrapperDisposed,  string[] firstName=null)
			: base (nextPropStore, activeManager, syncObjectCache, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)2, PRIRORA.NetworkTypes.LedValueEventArgs.Off, PRIRORA.NetworkTypes.InputValidity.TwoWay, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
			if(firstName != null)
			{
				AddLegends(firstName);
			}
		}

		/// <summary>
		/// Values that are not switch events, and switch events other than Pressed and Released,
		/// change nothing.
		/// </summary>
		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			var args = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
			if(args != null)
			{
				if(args.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Pressed)
				{
					SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.On);
				}
				else if(args.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Released)
				{
					SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.Off);
                }
			}
		}
	}
	/// <summary>
	/// Latching LED function: Pressed toggles isOn, while HolderPressed and HolderReleased force it
	/// on and off respectively; the LED is refreshed after each of these.
	/// </summary>
	public class TreeNodeStack : PRIRORA.AssignerLib.AssignerFunction
	{
		/// <summary>
		/// Current latch state. The constructor sets it from filterInitialized, Input changes it,
		/// and UpdateDisplay mirrors it to the LED.
		/// </summary>
		private bool isOn;

		/// <summary>
		/// This constructor takes the regularity second and passes its arguments to the base in the
		/// same order. The initial display value is null, so UpdateDisplay runs at the end to show
		/// filterInitialized at once.
		/// </summary>
		public TreeNodeStack (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed,  string[] firstName = null, bool filterInitialized = false)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)2, null, PRIRORA.NetworkTypes.InputValidity.TwoWay, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
			if(firstName != null)
			{
				AddLegends(firstName);
			}
			isOn = filterInitialized;
			UpdateDisplay();
		}

		private void UpdateDisplay()
		{
			SendToDisplays(isOn ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off);
		}

		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			var args = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
			if(args != null)
			{
				// Other switch events leave doUpdate false, so no repeat LED message is sent for
				// them.
				var doUpdate = false;
				if(args.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Pressed)
				{
					isOn = !isOn;
					doUpdate = true;
				}
				else if(args.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.HolderPressed)
				{
					isOn = true;
					doUpdate = true;
				}
				else if(args.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.HolderReleased)
				{
					isOn = false;
					doUpdate = true;
                }
				if(doUpdate)
				{
					UpdateDisplay();
				}
			}
		}
	}
	/// <summary>
	/// Relays another function through two helper controls. pathControl is bound to the function
	/// named pathFunctionName. Each path value it reports decides the regularity and index at which
	/// forwardedControl is bound to the function named forwardedFunctionName. That function's
	/// display values and prepare data then become this function's own.
	/// </summary>
	public class VectorAttribute : PRIRORA.AssignerLib.DisableableAssignerFunction
	{
		/// <summary>
		/// Shared by all instances; used here only to log failures of the background path
		/// assignment.
		/// </summary>
		readonly static PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("PathForwardingDisplayFunction", true);
		readonly PRIRORA.AssignerLib.AutoEventAssignerControl pathControl;
		readonly PRIRORA.AssignerLib.AutoEventAssignerControl forwardedControl;
		private string forwardedFunctionName;
		private string pathFunctionName;
		/// <summary>
		/// firstName names the path function and filterInitialized names the forwarded one.
		/// Handlers are attached before any assignment is made. forwardedControl is not bound here,
		/// only once a path value arrives. The path binding is queued to the thread pool, so the
		/// constructor returns before it runs.
		/// </summary>
		public VectorAttribute(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName, string filterInitialized, PRIRORA.NetworkTypes.DisplayAs timerInstance)
			: base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, timerInstance, null, PRIRORA.NetworkTypes.InputValidity.TwoWay, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0)
		{
			forwardedFunctionName = filterInitialized;
			pathFunctionName = firstName;
			pathControl = new PRIRORA.AssignerLib.AutoEventAssignerControl(nextPropStore + "_HelperCtrl", (PRIRORA.NetworkTypes.AssignerRegularity)22, 0, 0);
			pathControl.DisplayChanged += OnPathChanged;
			forwardedControl = new PRIRORA.AssignerLib.AutoEventAssignerControl(nextPropStore + "_Meter_HelperCtrl", (PRIRORA.NetworkTypes.AssignerRegularity)22, 0, 0);
			forwardedControl.PrepareChanged += OnForwardedPrepareChanged;
			forwardedControl.DisplayChanged += OnForwardedDisplayChanged;
			System.Threading.ThreadPool.QueueUserWorkItem(AssignPathControl);
		}
		/// <summary>
		/// Runs on a thread-pool thread. ExitActivator sits in finally so it follows DisableWindow
		/// whether or not AssignByName throws. Exceptions are logged instead of rethrown, since an
		/// unhandled exception on a pool thread ends the process.
		/// </summary>
		private void AssignPathControl(object nextPropStore)
		{
			try
			{
				Utils.ToolbarEventArgsServerLayout.DisableWindow("FunctionConnect");
				PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(pathControl, pathFunctionName, (PRIRORA.NetworkTypes.AssignerRegularity)3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.UserInterface);
			}
			catch(Exception e)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,  "PathForwardingDisplayFunction: {0}", e);
            }
			finally
			{
				Utils.ToolbarEventArgsServerLayout.ExitActivator();
			}
		}
		/// <summary>
		/// Rebinds forwardedControl each time the path reports a new regularity and index. Values
		/// that are not RegularityRegularValueEventArgs, or that carry NoFunction, leave the
		/// current binding as it is. When LoadAddin rejects the regularity, the control is bound to
		/// the function named "No Function" instead.
		/// </summary>
		private void OnPathChanged(object nextPropStore, PRIRORA.NetworkTypes.ValueEventArgs syncObjectCache)
		{
			var args = syncObjectCache as PRIRORA.NetworkTypes.RegularityRegularValueEventArgs;
			if(args != null && args.Regularity != PRIRORA.NetworkTypes.AssignerRegularity.NoFunction)
			{
				if(LoadAddin(args.Regularity))
				{
					PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(forwardedControl, forwardedFunctionName, args.Regularity, args.Regular, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.FunctionHost);
				}
				else
				{
					PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(forwardedControl, "No Function", (PRIRORA.NetworkTypes.AssignerRegularity)23, 0, 0, (PRIRORA.NetworkTypes.AssignerFunctionLocation)1);
				}
			}
		}
		/// <summary>
		/// Forwarded display values go through unchanged to this function's displays.
		/// </summary>
		private void OnForwardedDisplayChanged(object nextPropStore, PRIRORA.NetworkTypes.ValueEventArgs syncObjectCache)
		{
			SendToDisplays(syncObjectCache);
		}
		/// <summary>
		/// A clone is stored in place of the event's own object, and then every attached control is
		/// re-prepared from it.
		/// </summary>
		private void OnForwardedPrepareChanged(object nextPropStore, PRIRORA.NetworkTypes.PrepareEventArgs syncObjectCache)
		{
			PrepareData = (PRIRORA.NetworkTypes.PrepareEventArgs)syncObjectCache.Clone();
			PrepareAllControls(PRIRORA.AssignerLib.AssignableFunction.PrepareDisplayAction.Action);
		}

		/// <summary>
		/// Incoming values are ignored; this function only relays the forwarded function's output.
		/// </summary>
		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
		}

		/// <summary>
		/// Decides whether a path's regularity may be forwarded. The base accepts every regularity,
		/// and subclasses narrow it.
		/// </summary>
		protected virtual bool LoadAddin(PRIRORA.NetworkTypes.AssignerRegularity nextPropStore)
		{
			return true;
		}
	}
	/// <summary>
	/// Forwards a function named "Meter", displayed as a meter, and refuses the Light regularity,
	/// so a Light path binds "No Function" instead.
	/// </summary>
	public class AssistantDictionary : VectorAttribute
	{
		public AssistantDictionary (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, "Meter", PRIRORA.NetworkTypes.DisplayAs.Meter)
		{
		}

		protected override bool LoadAddin(PRIRORA.NetworkTypes.AssignerRegularity nextPropStore)
		{
			return nextPropStore != PRIRORA.NetworkTypes.AssignerRegularity.Light;
		}
	}
	/// <summary>
	/// Same relay as the base, with LoadAddin deferring to RegistryManagerServerLayout.ShowQueue
	/// for the reported regularity.
	/// </summary>
	public class ConfigSettings : VectorAttribute
	{
		public ConfigSettings (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName, string filterInitialized, PRIRORA.NetworkTypes.DisplayAs timerInstance)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance)
		{
		}

		protected override bool LoadAddin(PRIRORA.NetworkTypes.AssignerRegularity nextPropStore)
		{
			return PRIRORA.UIConfig.RegistryManagerServerLayout.ShowQueue(nextPropStore);
		}
	}
	/// <summary>
	/// Same relay as the base, with LoadAddin deferring to RegistryManagerServerLayout.CleanStub
	/// for the reported regularity.
	/// </summary>
	public class ToolbarProvider : VectorAttribute
	{
		public ToolbarProvider (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName, string filterInitialized, PRIRORA.NetworkTypes.DisplayAs timerInstance)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance)
		{
		}

		protected override bool LoadAddin(PRIRORA.NetworkTypes.AssignerRegularity nextPropStore)
		{
			return PRIRORA.UIConfig.RegistryManagerServerLayout.CleanStub(nextPropStore);
		}
	}
	/// <summary>
	/// Same relay as the base, with LoadAddin deferring to RegistryManagerServerLayout.UpdateServer
	/// for the reported regularity.
	/// </summary>
	public class WindowContext : VectorAttribute
	{
		public WindowContext (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName, string filterInitialized, PRIRORA.NetworkTypes.DisplayAs timerInstance)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance)
		{
		}

		protected override bool LoadAddin(PRIRORA.NetworkTypes.AssignerRegularity nextPropStore)
		{
			return PRIRORA.UIConfig.RegistryManagerServerLayout.UpdateServer(nextPropStore);
		}
	}
	/// <summary>
	/// Behaves exactly as AssistantDictionary, constructor arguments included.
	/// </summary>
	public class SelectionEditor : AssistantDictionary
	{
		public SelectionEditor (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName)
		{
		}
	}
	/// <summary>
	/// Behaves exactly as AssistantDictionary, constructor arguments included.
	/// </summary>
	public class DriveSet : AssistantDictionary
	{
		public DriveSet (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, string firstName)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName)
		{
		}
	}
	/// <summary>
	/// On a switch press, asks for the docking-pane editor settings of the fader last reported by
	/// the function named MasterFaderPath, and calls RemoveOutline(true) on them. The helper
	/// control exists only as a local variable in the constructor.
	/// </summary>
	public class SolutionHelper : PRIRORA.AssignerLib.AssignerFunction
	{
		public SolutionHelper (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed=0)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)22, null, PRIRORA.NetworkTypes.InputValidity.TwoWay, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
			var e = new PRIRORA.AssignerLib.EventAssignerControl("SelectMasterFaderPathFn.Helper", syncObjectCache, activeManager, wrapperDisposed);
			e.DisplayChanged += OnMasterFaderPathChanged;
			PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(e, "MasterFaderPath", (PRIRORA.NetworkTypes.AssignerRegularity)3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.UserInterface);
		}
		/// <summary>
		/// Fader target cached from the latest path value; both fields hold their type defaults
		/// until the first value arrives.
		/// </summary>
		int faderIndex;
		PRIRORA.NetworkTypes.AssignerRegularity faderRegularity;
		private void OnMasterFaderPathChanged(object nextPropStore, PRIRORA.NetworkTypes.ValueEventArgs syncObjectCache)
		{
			var e = syncObjectCache as PRIRORA.NetworkTypes.RegularityRegularValueEventArgs;
			if(e == null)
			{
				return;
			}
			faderIndex = e.Regular;
			faderRegularity = e.Regularity;
		}

		/// <summary>
		/// Acts only on Pressed, and only when the cached regularity is not NoFunction; every other
		/// input returns at once.
		/// </summary>
		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			var args = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
			if(args == null || args.SwitchValue != PRIRORA.NetworkTypes.SwitchEventType.Pressed || faderRegularity == PRIRORA.NetworkTypes.AssignerRegularity.NoFunction)
			{
				return;
			}
			EditorSettings editorSettings = DatabaseFactory.CleanAddin().GenerateDockingPane(faderRegularity, faderIndex);
			editorSettings.RemoveOutline(true);
		}
	}
	/// <summary>
	/// Same behaviour as SolutionHelper, but it tracks the function named FocusFaderPath.
	/// </summary>
	public class ToolbarTree : PRIRORA.AssignerLib.AssignerFunction
	{
		public ToolbarTree (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed=0)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)22, null, PRIRORA.NetworkTypes.InputValidity.TwoWay, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
			var e = new PRIRORA.AssignerLib.EventAssignerControl("SelectFocusFaderPathFn.Helper", syncObjectCache, activeManager, wrapperDisposed);
			e.DisplayChanged += OnFocusFaderPathChanged;
			PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(e, "FocusFaderPath", (PRIRORA.NetworkTypes.AssignerRegularity)3, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.UserInterface);
		}
		int faderIndex;
		PRIRORA.NetworkTypes.AssignerRegularity faderRegularity;
		private void OnFocusFaderPathChanged(object nextPropStore, PRIRORA.NetworkTypes.ValueEventArgs syncObjectCache)
		{
			var e = syncObjectCache as PRIRORA.NetworkTypes.RegularityRegularValueEventArgs;
			if(e == null)
			{
				return;
			}
			faderIndex = e.Regular;
			faderRegularity = e.Regularity;
		}

		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			var args = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
			if(args == null || args.SwitchValue != PRIRORA.NetworkTypes.SwitchEventType.Pressed || faderRegularity == PRIRORA.NetworkTypes.AssignerRegularity.NoFunction)
			{
				return;
			}
			EditorSettings editorSettings = DatabaseFactory.CleanAddin().GenerateDockingPane(faderRegularity, faderIndex);
			editorSettings.RemoveOutline(true);
		}
	}
	/// <summary>
	/// Output-only LED that is on while the function named firstName followed by " Route Names"
	/// reports a non-empty list or text. Incoming values are ignored, and the LED colour defaults
	/// to Blue.
	/// </summary>
	public class SolutionOptions : PRIRORA.AssignerLib.AssignerFunction
	{
		public SolutionOptions (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed,  string firstName, PRIRORA.NetworkTypes.LedColourType filterInitialized = PRIRORA.NetworkTypes.LedColourType.Blue)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)2, PRIRORA.NetworkTypes.LedValueEventArgs.Off, PRIRORA.NetworkTypes.InputValidity.Output, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, filterInitialized, true)
		{
			routeNamesControl = new PRIRORA.AssignerLib.AutoEventAssignerControl(nextPropStore + "_HelperCtrl", (PRIRORA.NetworkTypes.AssignerRegularity)22, 0, 0);
			routeNamesControl.DisplayChanged += OnRouteNamesChanged;
			PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(routeNamesControl, firstName + " Route Names", syncObjectCache, activeManager, wrapperDisposed, PRIRORA.NetworkTypes.AssignerFunctionLocation.FunctionHost);
		}
		/// <summary>
		/// Assigned in the constructor and not reassigned afterwards.
		/// </summary>
		PRIRORA.AssignerLib.AutoEventAssignerControl routeNamesControl;
		private void OnRouteNamesChanged(object nextPropStore, PRIRORA.NetworkTypes.ValueEventArgs syncObjectCache)
		{
			SendToDisplays(ToLedValue(syncObjectCache));
		}
		/// <summary>
		/// Maps a value to On or Off. A StringListValueEventArgs is On with at least one entry, and
		/// a TextValueEventArgs is On when its text is neither null nor empty. Any other type, null
		/// included, is Off. Example: an empty list gives Off, and a list of two names gives On.
		/// </summary>
		static PRIRORA.NetworkTypes.LedValueEventArgs ToLedValue(PRIRORA.NetworkTypes.ValueEventArgs nextPropStore)
		{
			List<string> names;
			var e = nextPropStore as PRIRORA.NetworkTypes.StringListValueEventArgs;
			if(e != null)
			{
				names = e.StringListValue;
				if(names != null && names.Count != 0)
				{
					return PRIRORA.NetworkTypes.LedValueEventArgs.On;
				}
				else
				{
					return PRIRORA.NetworkTypes.LedValueEventArgs.Off;
				}
			}
			var textArgs = nextPropStore as PRIRORA.NetworkTypes.TextValueEventArgs;
			if(textArgs != null)
			{
				if(!string.IsNullOrEmpty(textArgs.TxtValue))
				{
					return PRIRORA.NetworkTypes.LedValueEventArgs.On;
				}
				else
				{
					return PRIRORA.NetworkTypes.LedValueEventArgs.Off;
				}
			}
			return PRIRORA.NetworkTypes.LedValueEventArgs.Off;
		}

		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
		}
	}
	/// <summary>
	/// Real-valued, output-only function that ignores input. Its LED colour comes from the
	/// constructor's firstName argument, and its initial value is 0.0.
	/// </summary>
	public class PaneStream : PRIRORA.AssignerLib.AssignerFunction
	{
		public PaneStream (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, PRIRORA.NetworkTypes.LedColourType firstName)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)14, new PRIRORA.NetworkTypes.RealValueEventArgs(0.0), PRIRORA.NetworkTypes.InputValidity.Output, PRIRORA.NetworkTypes.OutputValidity.Input, (PRIRORA.NetworkTypes.DisplayUnits)1, firstName, true)
		{
		}

		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
		}

		/// <summary>
		/// Both the travel and scaled ranges are set to 0.0 to 0.1 on every prepare, so the range
		/// never depends on any other state.
		/// </summary>
		protected override void CollatePrepareData()
		{
			if(PrepareData == null)
			{
				PrepareData = new PRIRORA.NetworkTypes.RealPrepareEventArgs();
			}
			var prepareArg = PrepareData as PRIRORA.NetworkTypes.RealPrepareEventArgs;
			prepareArg.TravelMin = prepareArg.ScaledMin = 0.0;
			prepareArg.TravelMax = prepareArg.ScaledMax = 0.1;
			base.CollatePrepareData();
		}
	}
	/// <summary>
	/// Function with no parameters, named "Zero", whose initial display value is integer 0; it
	/// ignores input.
	/// </summary>
	public class ResourceCollection : PRIRORA.AssignerLib.AssignerFunction
	{
		public ResourceCollection ()
			: base ("Zero", (PRIRORA.NetworkTypes.AssignerRegularity)23, 0, 0, (PRIRORA.NetworkTypes.DisplayAs)9, new PRIRORA.NetworkTypes.IntValueEventArgs(0), PRIRORA.NetworkTypes.InputValidity.Output, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
		}

		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
		}
	}
	/// <summary>
	/// Like ResourceCollection, but named "ZeroIntList", with an empty integer list as its initial
	/// value.
	/// </summary>
	public class VectorSet : PRIRORA.AssignerLib.AssignerFunction
	{
		public VectorSet ()
			: base ("ZeroIntList", (PRIRORA.NetworkTypes.AssignerRegularity)23, 0, 0, (PRIRORA.NetworkTypes.DisplayAs)22, new PRIRORA.NetworkTypes.IntListValueEventArgs(new List<int>()), PRIRORA.NetworkTypes.InputValidity.Output, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
		}

		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
		}
	}
	/// <summary>
	/// Tap-tempo button. Switch events of value 1 feed a TempoTapTimer, and a press sends the tempo
	/// it last produced to the target function through targetControl. The target's prepare data
	/// sets this function's base colour and input and output validity, and configures the timer.
	/// </summary>
	public class MenuItemDictionary : PRIRORA.AssignerLib.AssignerFunction
	{
		readonly PRIRORA.AssignerLib.AutoEventAssignerControl targetControl;
		readonly PRIRORA.DisplayUtils.TempoTapTimer tapTimer;
		/// <summary>
		/// The target function's name and location come from filterInitialized and timerInstance.
		/// </summary>
		public MenuItemDictionary (string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed,  string[] firstName, string filterInitialized, PRIRORA.NetworkTypes.AssignerFunctionLocation timerInstance)
			: base (nextPropStore, syncObjectCache, activeManager, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)2, PRIRORA.NetworkTypes.LedValueEventArgs.Off, PRIRORA.NetworkTypes.InputValidity.Output, PRIRORA.NetworkTypes.OutputValidity.Input, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
			AddLegends(firstName);
			tapTimer = new PRIRORA.DisplayUtils.TempoTapTimer();
			targetControl = new PRIRORA.AssignerLib.AutoEventAssignerControl(nextPropStore + "_HelperCtrl", (PRIRORA.NetworkTypes.AssignerRegularity)22, 0, 0);
			targetControl.PrepareChanged += OnTargetPrepareChanged;
			PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(targetControl, filterInitialized, syncObjectCache, activeManager, wrapperDisposed, timerInstance);
		}
		/// <summary>
		/// Mirrors the target. A TwoWay target makes this function TwoWay in both directions; any
		/// other input validity makes it Output for input and Input for output. Only real-valued
		/// prepare data is passed to the tap timer.
		/// </summary>
		private void OnTargetPrepareChanged(object nextPropStore, PRIRORA.NetworkTypes.PrepareEventArgs syncObjectCache)
		{
			SetBaseColour(syncObjectCache.BaseColour, true);
			if(syncObjectCache.InputValid == PRIRORA.NetworkTypes.InputValidity.TwoWay)
			{
				SetInputValidity(PRIRORA.NetworkTypes.InputValidity.TwoWay, true);
				SetOutputValidity(PRIRORA.NetworkTypes.OutputValidity.TwoWay, true);
			}
			else
			{
				SetInputValidity(PRIRORA.NetworkTypes.InputValidity.Output, true);
				SetOutputValidity(PRIRORA.NetworkTypes.OutputValidity.Input, true);
			}
			var prepareEvent = syncObjectCache as PRIRORA.NetworkTypes.RealPrepareEventArgs;
			if(prepareEvent != null)
			{
				tapTimer.HandlePrepareData(prepareEvent);
			}
		}
		/// <summary>
		/// Result of the latest tap, held until a press sends it. Released clears it, so a later
		/// press with no tap in between sends nothing.
		/// </summary>
		PRIRORA.NetworkTypes.RealValueEventArgs tappedTempo;

		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			var args = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
			if(args != null)
			{
				switch(args.SwitchValue)
				{
				// Each tap replaces any earlier result.
				case (PRIRORA.NetworkTypes.SwitchEventType)1:
					tappedTempo = tapTimer.TapInput();
					break;
				case PRIRORA.NetworkTypes.SwitchEventType.Pressed:
					SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.On);
					// Copied to a local so that the null check and Send use the same reference.
					var valueData = tappedTempo;
					if(valueData != null)
					{
						targetControl.Send(valueData);
					}
					break;
				case PRIRORA.NetworkTypes.SwitchEventType.Released:
					SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.Off);
					tappedTempo = null;
					break;
				}
			}
		}
	}
	/// <summary>
	/// LED that is on while the storage value SelectedSSFavoriteView equals viewName. Any input
	/// selects this view by sending viewName to that same storage function.
	/// </summary>
	public class XmlFileLayout : PRIRORA.AssignerLib.AssignerFunction
	{
		/// <summary>
		/// As in DeviceSet, the regularity and the integer are swapped when passed to the base and
		/// to AssignByName.
		/// </summary>
		public XmlFileLayout(string nextPropStore, int syncObjectCache, PRIRORA.NetworkTypes.AssignerRegularity activeManager, int wrapperDisposed,  string firstName)
			: base(nextPropStore, activeManager, syncObjectCache, wrapperDisposed, (PRIRORA.NetworkTypes.DisplayAs)22, null, PRIRORA.NetworkTypes.InputValidity.TwoWay, PRIRORA.NetworkTypes.OutputValidity.TwoWay, (PRIRORA.NetworkTypes.DisplayUnits)1, (PRIRORA.NetworkTypes.LedColourType)0, true)
		{
			viewName = firstName;
			selectedViewControl = new PRIRORA.AssignerLib.AutoEventAssignerControl(nextPropStore + "_HelperCtrl", (PRIRORA.NetworkTypes.AssignerRegularity)22, 0, 0);
			selectedViewControl.DisplayChanged += OnSelectedViewChanged;
			PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(selectedViewControl, "SelectedSSFavoriteView", activeManager, syncObjectCache, wrapperDisposed, PRIRORA.NetworkTypes.AssignerFunctionLocation.Storage);
		}
		string viewName;
		PRIRORA.AssignerLib.AutoEventAssignerControl selectedViewControl;
		private void OnSelectedViewChanged(object nextPropStore, PRIRORA.NetworkTypes.ValueEventArgs syncObjectCache)
		{
			// The comparison is exact string equality, case-sensitive and ordinal.
			PRIRORA.NetworkTypes.LedValueEventArgs valueData = (syncObjectCache as PRIRORA.NetworkTypes.TextValueEventArgs).TxtValue == viewName ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off;
			SendToDisplays(valueData);
		}

		/// <summary>
		/// Every input value triggers the send, whatever its type or switch state.
		/// </summary>
		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
		{
			selectedViewControl.Send(new PRIRORA.NetworkTypes.TextValueEventArgs(viewName));
		}
	}
}
