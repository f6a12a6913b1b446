namespace PRIRORA.GenericFunctionLib {
	using System;
	using System.Threading;
	using System.Diagnostics;
	using System.Collections.Generic;
	using System.Text;

	using PRIRORA.CmdInterp;
	using PRIRORA.AssignerLib;
	using PRIRORA.Severity;
	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;
	using System.Linq;

	#region FunctionContext
	/// <summary>
	/// Assigner function itself, for dealing with the Assigner lib and outputting events and values
	/// </summary>
	public abstract class FunctionContext : DisableableAssignerFunction {
		public const int firstGenerator = 4;

		/// <summary>
		/// assigner Fn arguments
		/// <param name="display">The display method to be used</param>
		/// <param name="legends">Legends display the function's action, context, and/or measure type</param>
		/// <param name="component">The <see cref="ComponentContext"/> that this is part of</param>
		/// <param name="measure">The type of measurement this assigner function represents</param>
		/// </summary>
		protected FunctionContext(FunctionId functionId, DisplayAs display,
			String[] legends, ComponentContext component, DisplayUnits measure = PRIRORA.NetworkTypes.DisplayUnits.NoUnits)
			: base(functionId, display, null, InputValidity.ChannelAndRange, OutputValidity.AnyChannel, measure, LedColourType.None) {
			// ReSharper disable DoNotCallOverridableMethodsInConstructor // Should never be deriving from this twice so that is not an issue
			ReplacePane = component;
			AddLegends(legends);
		}

		/// <summary>
		/// ease-of-use constructor using AssignerFunction constructor
		/// </summary>
		/// <param name="name">full name of this function, to be unique within assigner (radio sets a unique function file name algorithmically)</param>
		/// <param name="sortOrder">if &lt;0, way up high; if &gt; 0, way down the hierarchy</param>
		/// <param name="np">numeric part of name</param>
		/// <param name="tt">numeric part of location</param>
		/// <param name="functionImages"></param>
		/// <param name="legends"></param>
		/// <param name="component">The <see cref="ComponentContext"/> that this is part of</param>
		/// <param name="measure">The type of measurement this assigner function represents</param>
		protected FunctionContext(string name, AssignerRegularity sortOrder, int np, int tt, 
			DisplayAs functionImages, String[] legends, ComponentContext component, DisplayUnits measure = PRIRORA.NetworkTypes.DisplayUnits.NoUnits)
			: this(new FunctionId(name, sortOrder, np, tt), functionImages, legends, component, measure) { }



		// ReSharper disable once InconsistentNaming
		private static readonly SeverityTraceSource Severity =
			new SeverityTraceSource("GenericAssignerFunction", true);

		public ComponentContext ReplacePane { get; private set; }

		protected override void Input(ValueEventArgs rawVal) {
			// We are pretty specific about what event types we accept, so this is guaranteed to be right
			ValueEventArgs realRaw = rawVal;
			// Input hands every raw value to the owning component. The component runs
			// AssignerAction and, unless the action is ignored, spreads the result through
			// SortDatabase.
			ReplacePane.CopyPath(realRaw);
		}

		/// <summary>
		/// Convert an action message from a assigner button into output for this function
		/// </summary>
		/// <param name="currentDisplayValue">the current displayed value; may be <see langword="null"/></param>
		/// <param name="currentUngroupedValue">the current internal value; may be <see langword="null"/></param>
		/// <param name="linkedRawVal">The linked comonent's raw value</param>
		/// <param name="ignoreAction">Set when the action should not be carried out</param>
		/// <returns>The message that should be sent out on a button action</returns>
		public abstract ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction);

		/// <summary>
		/// Convert the current value to an output value (the norm)
		/// </summary>
		/// <param name="queryID">The current input value</param>
		/// <param name="activeFont">The current internal value</param>
		/// <param name="sessionCache">The value currently shown</param>
		/// <remarks>This implementation returns queryID as required for push buttons.
		/// Override this to do something else, like if this is an OOP with no inputs, or it's not a push
		/// button with identity tranmsorm</remarks>
		/// <returns></returns>
		public virtual ValueEventArgs UnregisterControl(ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache) {
			Severity.TraceEvent(TraceEventType.Verbose, 0, "Using default convert to output for {0}", this);
			return queryID;
		}

		private ValueEventArgs forcedValue;
		/// <summary>
		/// Forces this assigner button to a certain value
		/// </summary>
		/// <param name="queryID"></param>
		public void UnregisterImage(ValueEventArgs queryID) {
			// A non-null forced value blocks all later JoinControl publishing until this is called
			// again with null. Passing null clears the force and republishes the component's
			// current values.
			forcedValue = queryID;
			if (queryID == null) {
				// Clear the stream
				ClearStream(ReplacePane.CurrentDisplayValue, ReplacePane.CurrentUngroupedValue, ReplacePane.CurrentValue);
			}
			else {
				// We need to get the configd value so that the stream doesn't go all out of ocnfig
				var val = ReplacePane.LimitOutputValue(queryID);
				ClearStream(val, val, val);
			}
		}

		/// <summary>
		/// Published out the current output value, if there is none currnetly published
		/// </summary>
		/// <param name="queryID">The current displayed state</param>
		/// <param name="activeFont"></param>
		/// <param name="sessionCache"></param>
		public void JoinControl(ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache) {
			// While a value is forced, ordinary updates are dropped, so the forced output stays on
			// the displays.
			if (forcedValue == null)
				ClearStream(queryID, activeFont, sessionCache);
		}

		/// <summary>
		/// Send the correct output to each object managed by our radio function
		/// </summary>
		/// <param name="queryID"></param>
		/// <param name="activeFont"></param>
		/// <param name="sessionCache"></param>
		protected virtual void ClearStream(ValueEventArgs queryID, ValueEventArgs activeFont, ValueEventArgs sessionCache) {
			// The value sent to displays comes from UnregisterControl. By default that is the
			// first argument, the display value, unchanged.
			var val = UnregisterControl(queryID, activeFont, sessionCache);
			// Output to our assigner function also 
			// (no calculations, since it was already updated when we got the displayed value)
			SendToDisplays(val);
		}
	}
	#endregion FunctionContext


	/// <summary>
	/// Extension methods for dealing with <c>IEnumerable&lt;FunctionContext></c>
	/// </summary>
	public static class TemplateLoader {
		public static void ReduceSelection(this IEnumerable<FunctionContext> paneOne, IEnumerable<FunctionContext> paneTwo) {
			// Only functions that implement ViewList take part in pairing. Other functions are
			// filtered out before the zip, so they never shift the pairing.
			var paneOneColored = paneOne.BatchBuildTemplate();
			var paneTwoColored = paneTwo.BatchBuildTemplate();

			// Zip pairs the filtered functions by position and stops at the shorter list. Any
			// extra functions in the longer pane stay unlinked and keep whatever partner they had
			// before.
			var pairs = paneOneColored.Zip(paneTwoColored, (left, right) => new ContextService<FunctionContext, FunctionContext>(left, right));
			foreach (var item in pairs) {
				((ViewList)item.left).LinkedPartner = item.right;
				((ViewList)item.right).LinkedPartner = item.left;
			}
		}

		public static void PublishClient(this IEnumerable<FunctionContext> paneOne) {
			// This clears the link only on this pane's functions. Partners that pointed here keep
			// their reference until their own pane is cleared too.
			foreach (var item in paneOne.BatchBuildTemplate()) {
				((ViewList)item).LinkedPartner = null;
			}
		}

		public static IEnumerable<FunctionContext> BatchBuildTemplate(this IEnumerable<FunctionContext> colored) {
			return colored.Where(item => item is ViewList);
		}
	}


	#region DatabaseEventArgs
	/// <summary>
	/// Marks whether a function's action should be passed on to linked functions
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class DatabaseEventArgs : Attribute {
		/// <summary>
		/// Constructor, with a default of always-linkable.
		/// </summary>
		/// <param name="isActionLinkable">Directs whether to send the action to other panes</param>
		public DatabaseEventArgs(bool isActionLinkable = true) {
			this.IsActionLinkable = isActionLinkable;
		}

		/// <summary>
		/// Whether to invoke the Action (the button push) in the View lists in the other pane.
		/// <code>True</code> means invoke the button action; <code>False</code> means just change the
		/// stream states
		/// </summary>
		public bool IsActionLinkable { get; set; }

		/// <summary>
		/// Check to see if the specified tyoe has hinted it should do commandeering
		/// </summary>
		/// <param name="obj">The object to inspect</param>
		/// <returns><see langword="true"/> if the item has hinted it should do the action,
		/// <see langword="false"/> in any other case</returns>
		public static bool DeployCommand(object obj) {
			var attrs = obj.GetType().GetCustomAttributes(typeof(DatabaseEventArgs), true);
			// Only an attribute that is present and has IsActionLinkable true returns true. A type
			// without the attribute counts as not linkable.
			return attrs.Length == 1 && ((DatabaseEventArgs)attrs[0]).IsActionLinkable;
		}
	}
	#endregion DatabaseEventArgs


	#region ActionProvider
	/// <summary>
	/// Assigner function for writing enum status settings.
	/// Bound to a <see cref="PictureBox"/>
	/// </summary>
	/// <typeparam name="queryID">The Enum type. You must set this in the derived type</typeparam>
	public class ActionProvider<queryID> : FunctionContext
		where queryID : struct {
		/// <summary>
		/// Constructor
		/// <param name="legends">Legends display the function's action, context, and/or measure type</param>
		/// <param name="component">The <see cref="ComponentContext"/> that this is part of</param>
		/// <param name="display">The display method to be used</param>
		/// </summary>
		public ActionProvider(FunctionId functionId, string[] legends, BitmapCollection<queryID>component, DisplayAs display = DisplayAs.PictureBox)
			: base(functionId, display, legends, component) {
		}

		/// <summary>
		/// Backwards-compatible constructor
		/// </summary>
		/// <param name="name">full name of this function, to be unique within assigner (radio sets a
		/// unique function file name algorithmically)</param>
		/// <param name="sortOrder">if &lt;0, way up high; if &gt; 0, way down the hierarchy</param>
		/// <param name="np">numeric part of name</param>
		/// <param name="tt">numeric part of location</param>
		/// <param name="functionImages"></param>
		/// <param name="component">The <see cref="ComponentContext"/> that this is part of</param>
		/// <param name="display">The display method to be used</param>
		public ActionProvider(string name, AssignerRegularity sortOrder, int np, int tt, string[] functionImages,
			BitmapCollection<queryID>component, DisplayAs display = DisplayAs.PictureBox)
			: this(new FunctionId(name, sortOrder, np, tt), functionImages, component, display) { }

		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue,
			ValueEventArgs linkedRawVal, out bool ignoreAction) {
			ignoreAction = false;

			var val = linkedRawVal as EnumValueEventArgs<queryID>;
			if (val == null) {
				// linkedRawVal may itself be null here. In that case GetType throws
				// NullReferenceException before the range exception is reached.
				MethodConverter.Severity.TraceEvent(TraceEventType.Error, 0, "linkedRawVal is not an EnumValueEventArgs, it is {0}", linkedRawVal.GetType());
				MethodConverter.Severity.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
				throw new ArgumentOutOfRangeException("linkedRawVal is not an EnumValueEventArgs");
			}

			// A new event is always built from the enum value, so the result is never the same
			// instance as the input.
			queryID translated = val.EnumValue;
			return new EnumValueEventArgs<queryID>(translated);
		}

		/// <summary>
		/// Default collate on our enum type if not overridden.
		/// </summary>
		protected override void CollatePrepareData() {
			// An existing PrepareData is kept, and the enum default is only filled in when none is
			// set yet. The base collate then runs on it either way.
			if (PrepareData == null)
				PrepareData = new EnumPrepareEventArgs<queryID>();
			base.CollatePrepareData();
		}
	}
	#endregion ActionProvider

	#region ProcessFactory
	/// <summary>
	/// The radiobutton panel itself, for dealing with the Assigner lib and outputting events and values
	/// </summary>
	/// <see cref="ActionProvider{T}"/>
	public class ProcessFactory<queryID> : ActionProvider<queryID>, ViewList
		where queryID : struct {
		private FunctionContext linkedPartner;
		/// <summary>
		/// Constructor
		/// <param name="legends">Legends display the function's action, context, and/or measure type</param>
		/// <param name="component">The <see cref="ComponentContext"/> that this is part of</param>
		/// <param name="display">The display method to be used</param>
		/// </summary>
		public ProcessFactory(FunctionId functionId, string[] legends, BitmapCollection<queryID>component, DisplayAs display = DisplayAs.PictureBox)
			: base(functionId, legends, component, display) { }

		/// <summary>
		/// Affiliated button, which could be null if the color state is unsure
		/// </summary>
		public FunctionContext LinkedPartner { get { return linkedPartner; } set { linkedPartner = value; } }

		/// <summary>
		/// Translate the action with the base <see cref="AssignerAction"/>, and set the affiliated
		/// button if there is one.
		/// </summary>
		/// <remarks>The linked partner's component is updated through
		/// <see cref="ComponentContext.SortDatabase"/></remarks>
		public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue,
			ValueEventArgs linkedRawVal, out bool ignoreAction) {
			var val = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawVal, out ignoreAction);

			// Pass the action on to the linked partner, if there is one
			if (!ignoreAction) {
				var left = LinkedPartner;
				if (left != null) {
					// The partner gets the value through SortDatabase without a force flag. So it
					// is skipped when this runs on the partner storage's recall thread.
					left.ReplacePane.SortDatabase(val);
				}
			}

			return val;
		}
	}
	#endregion ProcessFactory

	#region ComponentContext
	/// <summary>
	/// Value event as a component value(usually to do with radiobutton panels)
	/// </summary>
	public abstract class ComponentContext {
		private static readonly SeverityTraceSource Severity =
			new SeverityTraceSource("GenericFunction", true);

		private readonly ValueEventArgs originalValue;
		/// <summary>
		/// Assigner function for sending and receiving events
		/// </summary>
		public FunctionContext GenericAssignerFunction { get { return genericAssignerFunction; } private set { genericAssignerFunction = value; } }
		private FunctionContext genericAssignerFunction;
		/// <summary>
		/// Storage of the value
		/// </summary>
		public Directory GenericStorage { get { return genericStorage; } private set { genericStorage = value; } }
		private Directory genericStorage;
		/// <summary>
		/// Grouping of this component with others
		/// </summary>
		public ConfigStream GenericGrouping { get { return genericGrouping; } private set { genericGrouping = value; } }
		private ConfigStream genericGrouping;
		/// <summary>
		/// Internal value
		/// </summary>
		internal ValueEventArgs CurrentUngroupedValue { get { return currentUngroupedValue; } private set { currentUngroupedValue = value; } }
		private ValueEventArgs currentUngroupedValue;
		/// <summary>
		/// Display value
		/// </summary>
		internal ValueEventArgs CurrentDisplayValue { get { return currentDisplayValue; } private set { currentDisplayValue = value; } }
		private ValueEventArgs currentDisplayValue;
		/// <summary>
		/// What is currently being shown on the form
		/// </summary>
		protected internal ValueEventArgs CurrentValue { get { return currentValue; } private set { currentValue = value; } }
		private ValueEventArgs currentValue;
		/// <summary>
		/// The original value this component was created with.
		/// </summary>
		public ValueEventArgs OpenPackage { get { return originalValue; } }

		/// <summary>
		/// All three current values start as the very same instance as the original. That is why
		/// IncreaseAssistant does nothing until something replaces the internal value.
		/// </summary>
		protected ComponentContext(ValueEventArgs queryID) {
			originalValue = queryID;
			CurrentDisplayValue = queryID;
			CurrentValue = CurrentDisplayValue;
			CurrentUngroupedValue = CurrentDisplayValue;
		}

		/// <summary>
		/// Hook up assigner function, file store, and component
		/// </summary>
		/// <param name="queryID"></param>
		/// <param name="activeFont"></param>
		/// <param name="sessionCache"></param>
		public void HidePlugin(FunctionContext queryID, Directory activeFont, ConfigStream sessionCache) {
			// These three must be set before SortPlugin and JoinControl run, because both of them
			// dereference all three. Calling any other member before HidePlugin will fail on these
			// null references.
			GenericAssignerFunction = queryID;
			GenericStorage = activeFont;
			GenericGrouping = sessionCache;
			DeploymentOptions.SortPlugin(this);
			// If a value was forced through UnregisterImage before hookup, JoinControl publishes
			// nothing here.
			GenericAssignerFunction.JoinControl(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
		}

		/// <summary>
		/// Message from inside this component, from <see cref="FunctionContext"/> objects
		/// </summary>
		/// <param name="queryID"></param>
		public void CopyPath(ValueEventArgs queryID) {
			ValueEventArgs val;
			if (EditComponent(queryID, out val)) {
				SortDatabase(val);
			}
		}

		/// <summary>
		/// Message from outside this component, from Directory display or serial receiver
		/// <code>Unusual variance: does not use the component conversions nor limiter. Text is assumed
		/// correct</code>
		/// </summary>
		/// <param name="queryID"></param>
		/// <param name="activeFont"></param>
		public void SortDatabase(ValueEventArgs queryID, bool activeFont = false) {
			// Ignore calls on the storage's own thread unless forced
			if (Thread.CurrentThread.ManagedThreadId == GenericStorage.RecallThreadId && !activeFont) {
				return;
			}

			// Link to other panels
			bool allowMove;
			var dirty = GenericGrouping.ToggleDevice(out allowMove);
			if (dirty != null) {
				foreach (var item in dirty) {
					item.SortDatabase(queryID, activeFont);
				}
			}

			// Linked components in the grouping are updated before this check. So even when
			// allowMove is false, partner panes still get the value; only this component's own
			// move is skipped.
			if (!allowMove) {
				return;
			}

			ValueEventArgs remoteVal = null;
			// A null from ExtractTextFile means the move is refused, so nothing changes and no
			// storage write happens. Any non-null result is applied and also written to storage.
			if ((remoteVal = GenericGrouping.ExtractTextFile(queryID)) != null) {
				LoadPage(remoteVal, true);
			}
			else {
				Severity.TraceEvent(TraceEventType.Information, 0, "{0}: Ignoring move due to lockout", this);
			}
		}

		/// <summary>
		/// Do same as <see cref="SortDatabase"/> but skip the location one.
		/// </summary>
		/// <param name="queryID"></param>
		/// <param name="activeFont">true if the storage is to be updated too
		/// <code>Unusual variance: does not use the component conversions nor limiter. Text is assumed
		/// correct</code></param>
		internal void LoadPage(ValueEventArgs queryID, bool activeFont = false) {
			// This order matters. The internal value is set first, then the grouping is told of
			// it, then legends are refreshed, and the storage is written last. Both SelectIcon and
			// RemoveMenu read the value that was just stored.
			CurrentUngroupedValue = SortMemory(queryID);
			GenericGrouping.SelectIcon(CurrentUngroupedValue);
			RemoveMenu();
			if (activeFont)
				GenericStorage.EditRegistry(CurrentUngroupedValue);
		}

		/// <summary>
		/// Handles a new value from the network
		/// </summary>
		/// <param name="queryID">A new value requested from the network</param>
		internal void DisconnectToolbar(ValueEventArgs queryID) {
			// This uses the same re-entry guard as SortDatabase, but there is no way to force it
			// here. A network value that arrives on the storage thread is always dropped.
			if (Thread.CurrentThread.ManagedThreadId == GenericStorage.RecallThreadId) {
				return;
			}

			// Update the Component
			CurrentUngroupedValue = SortMemory(queryID);
			GenericStorage.EditRegistry(CurrentUngroupedValue);
		}

		/// <summary>
		/// Convert from Input to Output
		/// </summary>
		/// <param name="queryID">the current internal value</param>
		/// <param name="activeFont">the current displayed value</param>
		public bool EditComponent(ValueEventArgs queryID, out ValueEventArgs activeFont) {
			bool ignoreAction;
			activeFont = GenericAssignerFunction.AssignerAction(CurrentDisplayValue, CurrentUngroupedValue, queryID, out ignoreAction);
			return !ignoreAction;
		}

		/// <summary>
		/// Passthrough an event receive to the assigner function
		/// </summary>
		/// <param name="queryID"></param>
		/// <remarks>This version <b>ignores</b> any ExcludeLimits bool value</remarks>
		internal virtual void DetachAssembly(ValueEventArgs queryID) {
			// The display value is passed through SortMemory and then through the limiter. The
			// form value is derived from it by the grouping. Only after that is the function asked
			// to publish, so it sees the limited value.
			CurrentDisplayValue = LimitOutputValue(SortMemory(queryID));
			CurrentValue = GenericGrouping.ShowDatabase(CurrentDisplayValue);
			SaveImage();
			GenericAssignerFunction.JoinControl(CurrentDisplayValue, CurrentUngroupedValue, CurrentValue);
		}

		/// <summary>
		/// Spring back to the original value
		/// </summary>
		public void IncreaseAssistant() {
			// This is a reference comparison, not a value comparison. A value equal to the
			// original but held in a different instance still triggers a reload and a storage
			// write.
			if (!ReferenceEquals(CurrentUngroupedValue, originalValue)) {
				LoadPage(originalValue, true);
			}
		}

		/// <summary>
		/// Refresh what is shown for the current value
		/// </summary>
		public void SaveImage() {
			UpdateHardware();
		}

		/// <summary>
		/// Simpler front-end than to use the externally facing method
		/// </summary>
		public void GenerateMethod() {
			LoadPage(CurrentUngroupedValue, false);
		}

		public void SortQueue(ComponentContext queryID) {
			LoadPage(queryID.CurrentUngroupedValue, true);
		}

		/// <summary>
		/// Show the current value
		/// </summary>
		protected abstract void UpdateHardware();

		/// <summary>
		/// Override this to prepare a new internal value
		/// </summary>
		/// <param name="queryID"></param>
		/// <remarks>Default does nothing</remarks>
		protected virtual ValueEventArgs SortMemory(ValueEventArgs queryID) {
			return queryID;
		}

		/// <summary>
		/// Override this to use a value limiter on output
		/// </summary>
		/// <param name="requestedVal"></param>
		/// <returns></returns>
		/// <remarks>Default does nothing</remarks>
		public virtual ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal) {
			return requestedVal;
		}

		/// <summary>
		/// Update Legend and Dialog, if this has one
		/// </summary>
		/// <remarks>Default does nothing</remarks>
		protected virtual void RemoveMenu() { }

		public override string ToString() {
			var sb = new StringBuilder(base.ToString(), 128);
			sb.Append(" ID: ").Append(GenericAssignerFunction.Id);
			return sb.ToString();
		}
		#region DeploymentOptions
		/// <summary>
		/// Some use fns for developer
		/// </summary>
		public static class DeploymentOptions {
			private static readonly Dictionary<string, FormLayout> StringsByFile = new Dictionary<string, FormLayout>();
			static DeploymentOptions() {
				Singleton<DatabaseScope>.Instance.ConnectStore(new ToolbarOptions("GSstats", "Generic storage stats [show just knobs t/f]",
					new StoreLayout(UncheckAction)));
			}

			private class FormLayout {
				public string Storage;
				public string Grouping;
				public string Function;
				public bool Knob;
			}

			public static void SortPlugin(ComponentContext queryID) {
				var store = queryID.GenericStorage.GetType().ToString();
				var grouping = queryID.GenericGrouping.GetType().ToString();
				var func = queryID.GenericAssignerFunction.GetType().ToString();

				lock(StringsByFile) {
					FormLayout v;
					// Entries are keyed by function name. When components that share a name use
					// different classes, the column shows "Mixed" instead of a class name.
					if (StringsByFile.TryGetValue(queryID.GenericAssignerFunction.Name, out v)) {
						if (v.Storage != "Mixed" && v.Storage != store) {
							v.Storage = "Mixed";
						}
						if (v.Grouping != "Mixed" && v.Grouping != grouping) {
							v.Grouping = "Mixed";
						}
						if (v.Function != "Mixed" && v.Function != func) {
							v.Function = "Mixed";
						}
					}
					else {
						StringsByFile.Add(queryID.GenericAssignerFunction.Name, new FormLayout { Storage = store, Grouping = grouping,
							Function = func,
							Knob = (queryID.GenericAssignerFunction as Emulator) != null
						});
					}
				}
			}

			public static void UncheckAction() {
				bool databaseDeploy = false;
				// The knobs-only filter is read only when ExitDeployment returns false. Otherwise
				// every function is listed.
				if (!Singleton<DatabaseScope>.Instance.ExitDeployment()) {
					databaseDeploy = Singleton<DatabaseScope>.Instance.IncreaseIcon();
				}

				// The column widths are computed inside the lock, and are 0 if nothing has
				// been registered yet. Widths are the longest short class name, that is, the text
				// after the last dot. For example, "A.B.Store" gives 5.
				lock(StringsByFile) {
					int len1 = StringsByFile.Keys.Select(ExitXmlFile).DefaultIfEmpty(0).Max();
					int len2 = StringsByFile.Values.Select(SearchComponent).DefaultIfEmpty(0).Max();
					int len3 = StringsByFile.Values.Select(UncheckRegistry).DefaultIfEmpty(0).Max();
					int len4 = StringsByFile.Values.Select(ShowDevice).DefaultIfEmpty(0).Max();
					Console.WriteLine("{0}, {1}, {2}, {3}", "Function Name".PadLeft(len1), "Storage Class".PadLeft(len2),
						"Grouping Class".PadLeft(len3), "Function Class".PadLeft(len4));
					foreach (var kvp in StringsByFile) {
						if (databaseDeploy && !kvp.Value.Knob) {
							continue;
						}

						// PadLeft right-aligns each column to the longest entry. Entries that are
						// shorter get leading spaces.
						Console.WriteLine("{0}, {1}, {2}, {3}",
							kvp.Key.PadLeft(len1),
							kvp.Value.Storage.Split('.').Last().PadLeft(len2),
							kvp.Value.Grouping.Split('.').Last().PadLeft(len3),
							kvp.Value.Function.Split('.').Last().PadLeft(len4)
						);
					}
				}
			}

			private static int ExitXmlFile(string queryID) {
				return queryID.Length;
			}

			private static int SearchComponent(FormLayout queryID) {
				return queryID.Storage.Split('.').Last().Length;
			}

			private static int UncheckRegistry(FormLayout queryID) {
				return queryID.Grouping.Split('.').Last().Length;
			}

			private static int ShowDevice(FormLayout queryID) {
				return queryID.Function.Split('.').Last().Length;
			}
		}
		#endregion DeploymentOptions
	}
	#endregion ComponentContext

	#region DomainContext
	/// <summary>
	/// Component value (usually to do with radiobutton panels)
	/// </summary>
	public abstract class DomainContext : ComponentContext {
		protected DomainContext(BoolValueEventArgs queryID)
			: base(queryID) {
		}

		/// <summary>
		/// What is currently being shown on the form as a Boolean
		/// </summary>
		public BoolValueEventArgs CleanAspect { get { return (BoolValueEventArgs)CurrentValue; } }
	}
	#endregion DomainContext


	#region BitmapCollection
	/// <summary>
	/// A generic for all of my component types which use enums
	/// </summary>
	/// <typeparam name="queryID"></typeparam>
	public abstract class BitmapCollection<queryID> : ComponentContext
		where queryID : struct {
		/// <summary>
		/// Hook up the initial value, notifying our handler in e
		/// </summary>
		/// <param name="e"></param>
		protected BitmapCollection(EnumValueEventArgs<queryID> e) : base(e) { }

		/// <summary>
		/// Get the current value
		/// </summary>
		public EnumValueEventArgs<queryID> ToggleLine {
			// This cast throws InvalidCastException if the shown value is not an enum event of
			// this type.
			get { return (EnumValueEventArgs<queryID>)CurrentValue; }
		}
	}
	#endregion BitmapCollection
}
