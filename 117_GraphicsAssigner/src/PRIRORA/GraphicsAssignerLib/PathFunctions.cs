/*
 * Links hardware switch functions to path lists and path locks inside the assigner.
 * PathListSwitchFunctions builds one PathSwitchFunction for each regular of each supported
 * regularity, plus a PathListControl assigned to a path-list function. A switch press sends an Add
 * or Remove request out through that control, and the full path lists that come back at Display
 * turn matching switches on and every other switch off. PathLockedRegularityRegularFunction
 * follows a "PathInUse" function for the locked path and unlocks its strip through PathLockManager
 * when that LED is no longer on. PathLockedSwitch and PathSelectFunction pass switch input to
 * their managers, and QueryCrossPoint pairs an output regularity with a crosspoint function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
	/// <summary>
	/// AssignToFunction runs last in the constructor, after the switch dictionaries are filled, so
	/// if assignment calls back into the control, the switches it updates already exist.
	/// </summary>
	public class PathListSwitchFunctions
	{
		protected readonly PathListControl m_pathListControl;

		/// <summary>
		/// Keyed first by regularity, then by regular. It is filled only in the constructor and is
		/// the exact-match lookup used by UpdateSwitchesFromControl.
		/// </summary>
		protected readonly Dictionary<AssignerRegularity, Dictionary<int, PathSwitchFunction>>
			m_switchFunctions = new Dictionary<AssignerRegularity, Dictionary<int, PathSwitchFunction>>();

		protected PathListSwitchFunctions(NetworkFunctionId pathListFunctionId, string switchFunctionName,
			IEnumerable<AssignerRegularity> supportedRegularities, ControlId pathListControlId = null)
		{
			// With no explicit control id, one is derived from the function id by appending
			// ".Ctrl". For example, function "Mix" gives control "Mix.Ctrl" with the same
			// regularity, regular and index. pathListFunctionId is dereferenced here in that case,
			// so the null check below only matters when a control id is passed.
			ControlId controlId = pathListControlId ??
				new ControlId(pathListFunctionId.Name + ".Ctrl", pathListFunctionId.Regularity, pathListFunctionId.Regular,
					pathListFunctionId.Index);
			m_pathListControl = new PathListControl(controlId, this);
			foreach (AssignerRegularity regularity in supportedRegularities)
			{
				var regulars = new Dictionary<int, PathSwitchFunction>();
				// Every switch shares switchFunctionName and index 0 and differs only by
				// regularity and regular. A repeated regular would make Add throw here, and a
				// repeated regularity would make the Add below throw.
				foreach (int regular in regularity.AllRegulars())
					regulars.Add(regular,
						new PathSwitchFunction(new FunctionId(switchFunctionName, regularity, regular, 0), this));

				m_switchFunctions.Add(regularity, regulars);
			}

			if (pathListFunctionId != null)
				AssignToFunction(pathListFunctionId);
		}

		private static readonly SeverityTraceSource s_trace
			= new SeverityTraceSource("PathListSwitchFunctions");

		/// <summary>
		/// Recomputed on every read, so each caller walks all regularities and regulars afresh.
		/// </summary>
		protected IEnumerable<PathSwitchFunction> AllSwitchFunctions
		{
			get { return m_switchFunctions.Values.SelectMany(o => o.Values); }
		}

		public void AssignToFunction(NetworkFunctionId pathListFunctionId)
		{
			Assigner.TheAssigner.AssignById(m_pathListControl, pathListFunctionId);
		}

		protected void SetSwitchState(bool switchActive)
		{
			foreach (PathSwitchFunction switchFunction in AllSwitchFunctions)
				switchFunction.SetSwitchState(switchActive);
		}

		protected void SetSwitchOutputValidity(OutputValidity outputValidity)
		{
			foreach (PathSwitchFunction switchFunction in AllSwitchFunctions)
				switchFunction.SetOutputValidity(outputValidity, true);
		}

		protected void SetSwitchColour(LedColourType baseColour)
		{
			foreach (PathSwitchFunction switchFunction in AllSwitchFunctions)
				switchFunction.SetBaseColour(baseColour, true);
		}

		protected void SetSwitchColour(LedColourType baseColour, AssignerRegularity regularity, int regular)
		{
			PathSwitchFunction func = SwitchFunctionForPath(regularity, regular);
			if (func != null)
				func.SetBaseColour(baseColour, true);
		}

		protected void SetSwitchColour(LedColourType baseColour, PathListValueEventArgs.PathId path)
		{
			SetSwitchColour(baseColour, path.Regularity, path.Regular);
		}


		/// <summary>
		/// Linear scan that returns null for an unknown path. The colour overloads skip such paths
		/// silently.
		/// </summary>
		protected PathSwitchFunction SwitchFunctionForPath(AssignerRegularity regularity, int regular)
		{
			return
				AllSwitchFunctions.FirstOrDefault(o => o.Regularity == regularity && o.Regular == regular);
		}

		protected PathSwitchFunction SwitchFunctionForPath(PathListValueEventArgs.PathId path)
		{
			return SwitchFunctionForPath(path.Regularity, path.Regular);
		}

		/// <summary>
		/// Sends a one-element Add request. No LED changes here; the switch follows whatever list
		/// later arrives at Display.
		/// </summary>
		protected virtual void RequestAddPath(AssignerRegularity regularity, int regular)
		{
			m_pathListControl.Send(new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Add,
				new List<PathListValueEventArgs.PathId> {new PathListValueEventArgs.PathId(regularity, regular)}));
		}

		protected virtual void RequestRemovePath(AssignerRegularity regularity, int regular)
		{
			m_pathListControl.Send(new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Remove,
				new List<PathListValueEventArgs.PathId> {new PathListValueEventArgs.PathId(regularity, regular)}));
		}

		/// <summary>
		/// Builds the set of switches named by the list, then sets every switch to on or off
		/// against it. Paths with an unknown regularity or regular are ignored, and an empty list
		/// turns all switches off. For example, with switches A1 to A4 and paths (A,1) and (A,3),
		/// A1 and A3 go on while A2 and A4 go off.
		/// </summary>
		protected virtual void UpdateSwitchesFromControl(IEnumerable<PathListValueEventArgs.PathId> activePathIds)
		{
			var switchesThatSouldBeOn = new HashSet<PathSwitchFunction>();
			foreach (PathListValueEventArgs.PathId pathId in activePathIds)
			{
				AssignerRegularity regularity = pathId.Regularity;
				int regular = pathId.Regular;

				Dictionary<int, PathSwitchFunction> regularSwitches;
				PathSwitchFunction switchFunction;
				if (m_switchFunctions.TryGetValue(regularity, out regularSwitches) &&
					regularSwitches.TryGetValue(regular, out switchFunction))
				{
					switchesThatSouldBeOn.Add(switchFunction);
				}
			}
			foreach (PathSwitchFunction switchFunction in AllSwitchFunctions)
				switchFunction.SetSwitchState(switchesThatSouldBeOn.Contains(switchFunction));
		}

		/// <summary>
		/// Applies the prepare validity and base colour to every switch, after Prepare has already
		/// updated the switch states.
		/// </summary>
		protected virtual void PrepareSwitchesFromControl(PrepareEventArgs prepareData)
		{
			SetSwitchOutputValidity(prepareData.OutputValid);
			SetSwitchColour(prepareData.BaseColour);
		}

		#region nested classes

		protected class PathListControl : AssignerControl
		{
			private readonly PathListSwitchFunctions
				m_PathListSwitchFunctions;

			/// <summary>
			/// Holds the arguments of the most recent Prepare. Display applies incoming lists only
			/// while these report OutputValid.
			/// </summary>
			private PrepareEventArgs m_PrepareData;

			public PathListControl(ControlId controlId, PathListSwitchFunctions pathListSwitchFunctions)
				: base(controlId)
			{
				m_PathListSwitchFunctions = pathListSwitchFunctions;
			}

			/// <summary>
			/// Nothing ever adds to this list, so passing it to UpdateSwitches turns every switch
			/// off.
			/// </summary>
			private static readonly List<PathListValueEventArgs.PathId> ActivePathList
				= new List<PathListValueEventArgs.PathId>();

			public override void Display(ValueEventArgs e)
			{
				var info = e as PathListValueEventArgs;
				var action = e as ActionPathListValueEventArgs;
				if (info == null)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0,
						"PathListControl received value of type {0}, needs PathListValueEventArgs", e.GetType());
					return;
				}
				// A plain PathListValueEventArgs, or a Replace action, counts as a full list of
				// the current paths. Add and Remove requests go out through Send and are not
				// applied here.
				if (action != null && action.PathAction != ActionPathListValueEventArgs.ValueAction.Replace)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0,
						"PathListControl received unsupported action {0}", action.PathAction);
					return;
				}
				// Lists that arrive while output is not valid are dropped; switch state then waits
				// for the next list received while valid.
				if (m_PrepareData.OutputValid == OutputValidity.OutputValid)
					UpdateSwitches(info.PathIds);
			}

			public override void Prepare(PrepareEventArgs e)
			{
				m_PrepareData = e;
				// When output becomes invalid, all switches are cleared first, and then validity
				// and colour are applied to them.
				if (m_PrepareData.OutputValid != OutputValidity.OutputValid)
					UpdateSwitches(ActivePathList);
				m_PathListSwitchFunctions.PrepareSwitchesFromControl(e);
			}

			private void UpdateSwitches(IEnumerable<PathListValueEventArgs.PathId> listOfPaths)
			{
				m_PathListSwitchFunctions.UpdateSwitchesFromControl(listOfPaths);
			}
		}


		protected class PathSwitchFunction : AssignerFunction
		{
			private readonly PathListSwitchFunctions
				m_PathListSwitchFunctions;

			/// <summary>
			/// The LED state last shown. Press toggles relative to it.
			/// </summary>
			private bool m_SwitchActive;

			public PathSwitchFunction(FunctionId functionId, PathListSwitchFunctions pathListSwitchFunctions)
				: base(functionId, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown,
					LedColourType.NotSet, true)
			{
				m_PathListSwitchFunctions = pathListSwitchFunctions;
				AddLegends(new[] {"Link"});
				m_SwitchActive = false;
				UpdateDisplay();
			}

			/// <summary>
			/// Maps Off, On and Press to a path request. Other switch values leave newSwitchValue
			/// null and send nothing. m_SwitchActive is not changed here, so a press on a lit
			/// switch sends Remove and the LED waits for the returned list.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				var switchValue = e as SwitchValueEventArgs;
				if (switchValue != null)
				{
					bool? newSwitchValue = null;

					switch (switchValue.SwitchValue)
					{
						case SwitchEventType.Off:
							newSwitchValue = false;
							break;
						case SwitchEventType.On:
							newSwitchValue = true;
							break;
						case SwitchEventType.Press:
							newSwitchValue = !m_SwitchActive;
							break;
					}

					if (newSwitchValue.HasValue)
					{
						if (newSwitchValue.Value)
							m_PathListSwitchFunctions.RequestAddPath(Id.Regularity, Id.Regular);
						else
							m_PathListSwitchFunctions.RequestRemovePath(Id.Regularity, Id.Regular);
					}
				}
			}

			public void SetSwitchState(bool switchActive)
			{
				// Skips unchanged states so the same LED value is not resent.
				if (switchActive == m_SwitchActive)
					return;
				m_SwitchActive = switchActive;
				UpdateDisplay();
			}

			private void UpdateDisplay()
			{
				SendToDisplays((m_SwitchActive) ? LedValueEventArgs.On : LedValueEventArgs.Off);
			}
		}

		#endregion
	}

	public class PathLockedRegularityRegularFunction : RegularityRegularGenericFunction
	{
		public static readonly SeverityTraceSource s_trace
			= new SeverityTraceSource("PathLockedRegularityRegularFunction", SourceLevels.Warning);

		/// <summary>
		/// Regularity NotSet with regular 0 means no path is locked. UpdateHardware compares only
		/// the regularity.
		/// </summary>
		public static readonly RegularityRegularValueEventArgs
			NoAssignmentValue = new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

		private readonly EventAssignerControl m_PathInUseControl;

		private static readonly string[] lockHeader = new[] {"P Lk", "Path Lock"};

		public PathLockedRegularityRegularFunction(string name, AssignerRegularity regularity, int regular, int index)
			: base(NoAssignmentValue, null)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "Creating PathLockedRegularityRegularFunction {0} for {1} {2}",
				name, regularity, regular);

			SetFunctions(
				new RegularityRegularGenericAssignerFunction(name, regularity, regular, index, lockHeader, this,
					DisplayAs.DisplayAsPathLabel),
				new ClearOnlyShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
				new NoGenericGrouping(this));
			// This control is assigned to the locked path's PathInUse function, and its display
			// changes drive PathInUseDisplayChanged.
			m_PathInUseControl = new EventAssignerControl("PathLockPathInUseControl", regularity, regular, index);
			m_PathInUseControl.DisplayChanged += PathInUseDisplayChanged;
		}

		/// <summary>
		/// Non-LED values and LED On are ignored. Any other LED status unlocks the strip numbered
		/// by this function's Regular.
		/// </summary>
		private void PathInUseDisplayChanged(object sender, ValueEventArgs e)
		{
			var led = e as LedValueEventArgs;
			if (led == null)
				return;
			if (led.LedStatus == LedStatus.On)
				return;
			s_trace.TraceEvent(TraceEventType.Information, 0,
				"Unlocking strip {0} because path {1} {2} is no longer valid",
				GenericAssignerFunction.Regular,
				CurrentRegularityRegularValue.Regularity,
				CurrentRegularityRegularValue.Regular);
			Singleton<PathLockManager>.Instance.UnlockStrip(GenericAssignerFunction.Regular);
		}


		protected override void UpdateHardware()
		{
			bool pathLocked = (CurrentRegularityRegularValue.Regularity != NoAssignmentValue.Regularity);
			s_trace.TraceEvent(TraceEventType.Information, 0, "received {0} {1}. Is path Locked {2}",
				CurrentRegularityRegularValue.Regularity,
				CurrentRegularityRegularValue.Regular, pathLocked);

			// A locked path points the control at "PathInUse" for that regularity and regular,
			// index 0. Otherwise the control is assigned to NoFunction, so it stops following the
			// previous path.
			if (pathLocked)
			{
				Assigner.TheAssigner.AssignByName(m_PathInUseControl, "PathInUse",
					CurrentRegularityRegularValue.Regularity,
					CurrentRegularityRegularValue.Regular, 0, AssignerFunctionLocation.Here);
			}
			else
				Assigner.TheAssigner.AssignById(m_PathInUseControl,
					Assigner.TheAssigner.NoFunction.Id);
		}
	}

	public class PathLockedSwitch : AssignerFunction
	{
		private readonly PathLockSwitchManager
			m_PathLockSwitchManager;

		private static readonly string[] lockHeader = new[] {"P Lk", "Path Lock"};
		private bool m_locked;

		public PathLockedSwitch(string functionName, AssignerRegularity regularity, int regular, int index,
			PathLockSwitchManager pathLockSwitchManager)
			: base(functionName, regularity, regular, index,
				DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet,
				true)
		{
			m_PathLockSwitchManager = pathLockSwitchManager;
			AddLegends(lockHeader);

			s_trace.TraceEvent(TraceEventType.Information, 0, "Creating PathLockedSwitch {0} {1}",
				regularity, regular);
		}

		public static readonly SeverityTraceSource s_trace
			= new SeverityTraceSource("PathLockedSwitch", SourceLevels.Warning);


		/// <summary>
		/// Sends the LED value on every call, even when the state has not changed.
		/// </summary>
		public void SetLockState(bool isLocked)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, " Switch {0} is locked = {1}",
				Regular, isLocked);
			m_locked = isLocked;
			SendToDisplays((m_locked) ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}

		/// <summary>
		/// m_locked changes only through SetLockState, so Press asks for the opposite of the last
		/// state set there. Switch values other than Press, On and Off return before the manager is
		/// called.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			var send = e as SwitchValueEventArgs;
			if (send == null)
				return;
			bool? newState;
			switch (send.SwitchValue)
			{
				case SwitchEventType.Press:
					newState = !m_locked;
					break;
				case SwitchEventType.On:
					newState = true;
					break;
				case SwitchEventType.Off:
					newState = false;
					break;
				default:
					return;
			}
			s_trace.TraceEvent(TraceEventType.Information, 0, " Switch {0} got Input. Setting new state = {1}",
				Regular, newState.Value);
			m_PathLockSwitchManager.SwitchInput(Regular, newState.Value);
		}
	}

	public class PathSelectFunction : AssignerFunction
	{
		private readonly MasterSelectedPathBlock
			m_MasterPathBlock;

		private bool m_Selected;

		public PathSelectFunction(string name, AssignerRegularity regularity, int regular, int index,
			MasterSelectedPathBlock masterPathBlock, bool selected = false, LedColourType baseColour = LedColourType.NotSet)
			: base(name, regularity, regular, 0, DisplayAs.DisplayAsSwitch,
				selected ? LedValueEventArgs.On : LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid,
				DisplayUnits.DisplayUnitsUnknown, baseColour, true)
		{
			m_MasterPathBlock = masterPathBlock;
			m_Selected = false;

			AddLegends(new[] {"Sel", "Select"});
		}

		/// <summary>
		/// Press toggles the current selection. The tile check is made separately from the switch
		/// handling, so one event can both change selection and be passed to the master block.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			var input = e as SwitchValueEventArgs;

			if (input == null)
				return;

			switch (input.SwitchValue)
			{
				case SwitchEventType.Press:
					InputSelect(!Selected);
					break;

				case SwitchEventType.On:
					InputSelect(true);
					break;

				case SwitchEventType.Off:
					InputSelect(false);
					break;
			}

			var ledInput = e as TileSwitchValueEventArgs;

			if (ledInput != null)
			{
				m_MasterPathBlock.PathSelectedTileId(ledInput);
			}
		}

		/// <summary>
		/// Returns false without asking the master block when the state is already as requested.
		/// Otherwise the master block's function_OnSelect decides, and Selected changes only when
		/// it returns true.
		/// </summary>
		public bool InputSelect(bool selected)
		{
			if (Selected == selected)
				return false;

			if (m_MasterPathBlock.function_OnSelect(this, selected))
			{
				Selected = selected;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The setter sends an LED value only when the value actually changes.
		/// </summary>
		public bool Selected
		{
			get { return m_Selected; }
			set
			{
				if (value == m_Selected)
					return;
				m_Selected = value;
				SendToDisplays(value ? LedValueEventArgs.On : LedValueEventArgs.Off);
			}
		}
	}

	/// <summary>
	/// An immutable pair of an output regularity and a crosspoint function, both set only in the
	/// constructor.
	/// </summary>
	public class QueryCrossPoint
	{
		public QueryCrossPoint(AssignerRegularity regularityOut, CrossPointFunction function)
		{
			RegularityOut = regularityOut;
			Function = function;
		}

		public AssignerRegularity RegularityOut { get; private set; }
		public CrossPointFunction Function { get; private set; }
	}
}
