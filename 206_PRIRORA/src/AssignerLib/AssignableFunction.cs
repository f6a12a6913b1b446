using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
	// --  Class AssignableFunction  --

	public abstract class AssignableFunction
	{
		/// <summary>
		/// Null while no control is connected; it is created on the first add and reset to null
		/// when the last control is removed, so every reader must check for null.
		/// </summary>
		private List<AssignableControl> ListOfControls;
		private ValueEventArgs LastDisplayedValueContainer;
		/// <summary>
		/// Counts callers holding a snapshot from AcquireControls and is changed only under the
		/// ContainerInstance lock. As a byte it wraps back to zero after 255 outstanding acquires.
		/// </summary>
		private byte ContainerInstanceReferenceCounter;
		/// <summary>
		/// Static flag shared by every function. The first input after it is set records that
		/// function as the last one shown and clears the flag.
		/// </summary>
		private static bool _ReplaceLastFunctionShown;
		private static AssignableFunction _lastFunctionShown;
		private readonly FunctionId IdContainer;
		private PrepareEventArgs PrepareDataContainer;
		private AssignableControl LastControlContainer;

		private static readonly ValueEventArgs NoValueEventArgsContainer = new ValueEventArgs();
		/// <summary>
		/// One static lock object guards the control lists and reference counters of every
		/// instance, so list operations on different functions also serialise against each other.
		/// </summary>
		private static readonly object ContainerInstance = new object();
		/// <summary>
		/// A static set that is never cleared in this class, so an excluded function stays excluded
		/// for the life of the process.
		/// </summary>
		private static readonly HashSet<AssignableFunction> TouchTerminalsExcludedFunctionCollection = new HashSet<AssignableFunction>();
		private static readonly SeverityTraceSource FunctionTraceSource = new SeverityTraceSource("AssignableFunction");


		/// <summary>Handles an input value given to this function by a connected control.</summary>
		protected internal abstract void Input(ValueEventArgs e);

		/// <summary>Initialise a new instance of this class.</summary>
		protected AssignableFunction(string name, AssignerRegularity regularity, int regular, int index, ValueEventArgs initVal)
			: this(new FunctionId(name, regularity, regular, index), initVal)
		{
		}

		/// <summary>Initialise a new instance of this class.</summary>
		protected AssignableFunction(FunctionId functionId, ValueEventArgs initVal)
		{
			IdContainer = functionId;
			ListOfControls = null;
			// A null initVal means no value is sent to a control when it connects, until
			// SendToDisplays is called.
			LastDisplayedValueContainer = initVal;
		}


		/// <summary>Gets the "no event-args" event-args.</summary>
		public static ValueEventArgs NoValueEventArgs
		{
			get
			{
				return NoValueEventArgsContainer;
			}
		}


		/// <summary>Gets the identifier for this function.</summary>
		public FunctionId Id
		{
			get
			{
				return IdContainer;
			}
		}

		/// <summary>Gets the name of this function.</summary>
		/// <remarks>The name of this function is the name in its <see cref="FunctionId"/>.</remarks>
		public string Name
		{
			get
			{
				return Id.Name;
			}
		}

		/// <summary>Gets the regularity of this function.</summary>
		/// <remarks>The regularity of this function is the regularity in its <see cref="FunctionId"/>.</remarks>
		public AssignerRegularity Regularity
		{
			get
			{
				return Id.Regularity;
			}
		}

		/// <summary>Gets the regular of this function.</summary>
		/// <remarks>The regular of this function is the regular in its <see cref="FunctionId"/>.</remarks>
		public int Regular
		{
			get
			{
				return Id.Regular;
			}
		}

		/// <summary>Gets the index of this function.</summary>
		/// <remarks>The index of this function is the index in its <see cref="FunctionId"/>.</remarks>
		public int Index
		{
			get
			{
				return Id.Index;
			}
		}


		/// <summary>Gets or sets the prepare data.</summary>
		protected PrepareEventArgs PrepareData
		{
			get
			{
				return PrepareDataContainer;
			}
			set
			{
				PrepareDataContainer = value;
			}
		}

		/// <summary>Gets or sets the last AssignableControl which gave this function input.</summary>
		private AssignableControl LastControl
		{
			get
			{
				return LastControlContainer;
			}
			set
			{
				LastControlContainer = value;
			}
		}

		/// <summary>Gets the most recent output.</summary>
		public ValueEventArgs LastDisplayedValue
		{
			get
			{
				return LastDisplayedValueContainer;
			}
		}

		/// <summary>A special purpose debugging property - setting it (or clearing it) resets the replacement of the
		/// last-function-shown and recording of the current function as the last-function-shown.</summary>
		internal static bool ReplaceRegistry { set { _ReplaceLastFunctionShown = value; } }

		/// <summary>Excludes this assignable function from becoming the last-function-touched on a touch-terminal when
		/// a touch-message is sent to a control list attached to this function.</summary>
		public void ExcludeFromTouchTerminalCommand()
		{
			TouchTerminalsExcludedFunctionCollection.Add(this);
		}

		/// <summary>Excludes the last assignable function to have a message shown on a touch-terminal from being
		/// the last-function-touched when a touch-message is sent to a control list attached to this function.</summary>
		/// <remarks>Call this <b>after</b> sending a message to the touch-terminal but <b>before</b> notifying the
		/// AssignableControl that a touch-event has occurred (via, say,
		/// <c>AssignableControl.TouchTerminal.MakePress()</c>).</remarks>
		public static void ExcludeLastShownFromTouchTerminalCommand()
		{
			Console.WriteLine("Adding last function shown to untouchables....");
			// When no function has been shown yet, this adds null to the set. Later Contains(this)
			// checks are unaffected because this is never null.
			TouchTerminalsExcludedFunctionCollection.Add(_lastFunctionShown);
		}


		/// <summary>Shows this AssignableFunction's Id and type.</summary>
		public void ShowIdAndType(string preamble)
		{
			Console.WriteLine("{0}Name: \"{1}\"  Regularity: {2}  Regular: {3}  Index: {4}",
							  preamble, Id.Name, Id.Regularity, Id.Regular, Id.Index);
			Console.WriteLine("{0}Type: {1}", preamble, GetType());
		}

		/// <summary>Virtually called to show the fields of <b>this</b> AssignableFunction instance.</summary>
		/// <remarks>Derived classes should call <b>this method</b> at the end of their version.</remarks>
		public virtual void Show(string preamble)
		{
			ShowAssignableFunction(preamble);
		}

		/// <summary>Gets a string showing which AssignableControls are currently assigned this function.</summary>
		public string GetAssignedControlsString()
		{
			string assignedControlsString = String.Empty;

			// A null result means no controls are connected. Release runs only when a snapshot was
			// actually acquired, keeping the counter balanced.
			IEnumerable<AssignableControl> ps = AcquireControls();
			if (ps != null)
			{
				try
				{
					List<AssignableControl> lps = ps.ToList();
					if (lps.Count > 0)
					{
						// This builds a comma-separated list of bracketed ids, for example
						// controls 3 and 7 give "(3), (7)".
						assignedControlsString = lps.Select(c => c.Id)
													.Aggregate(String.Empty, (str, cid) => str + (!String.IsNullOrEmpty(str) ? ", " : null)
																						 + "(" + cid + ")");
					}
				}
				finally
				{
					ReleaseControls();
				}
			}

			return assignedControlsString;
		}

		/// <summary>Shows the fields of <b>this</b> AssignableFunction instance.</summary>
		/// <remarks>Derived classes can call <b>this</b> method as the last action of their corresponding version.</remarks>
		protected void ShowAssignableFunction(string preamble)
		{
			ShowIdAndType(preamble);

			if (ListOfControls?.Count > 0)
			{
				Console.WriteLine("{0}Connected controls:", preamble);
				// DeleteRegistry takes the lock itself, so the Count check above and the listing
				// are not atomic.
				Console.Write("{0}", DeleteRegistry(preamble + "  "));
			}
			else
			{
				Console.WriteLine("{0}No controls connected.", preamble);
			}

			if (PrepareDataContainer != null)
			{
				Console.WriteLine("{0}Prepare data:", preamble);
				Console.WriteLine("{0}  {1}", preamble, PrepareData);
			}
			else
			{
				Console.WriteLine("{0}No prepare data - never prepared?", preamble);
			}

			if (LastDisplayedValue != null)
			{
				Console.WriteLine("{0}Last displayed value:", preamble);
				Console.WriteLine("{0}  {1}", preamble, LastDisplayedValue);
			}
			else
			{
				Console.WriteLine("{0}No last displayed value.", preamble);
			}
		}


		/// <summary>Publishes access to the container of all connected controls then increases the reference count
		/// ensuring the container isn't disposed of while publishing.</summary>
		private IEnumerable<AssignableControl> AcquireControls()
		{
			List<AssignableControl> result = null;

			lock (ContainerInstance)
			{
				if (ListOfControls != null)
				{
					// This returns a copy, so callers can iterate outside the lock while controls
					// are added or removed concurrently.
					result = new List<AssignableControl>(ListOfControls);
					ContainerInstanceReferenceCounter++;
				}
			}

			return result;
		}

		/// <summary>Decreases the container reference count permitting disposal if required and the container is empty.</summary>
		/// <remarks>Do not call this method until you have finished all work with the container - you're giving up
		/// the right to look at the container with this call.</remarks>
		private void ReleaseControls()
		{
			lock (ContainerInstance)
			{
				// The guard keeps a release without a matching acquire from wrapping the byte
				// counter to 255.
				if (ContainerInstanceReferenceCounter > 0)
				{
					ContainerInstanceReferenceCounter--;
				}
			}
		}

		/// <summary>The number of controls connected to us.</summary>
		public int NumControls { get { lock (ContainerInstance) return ListOfControls?.Count ?? 0; } }

		/// <summary>Internally used to connect an AssignableControl to us.</summary>
		private void AddControl(AssignableControl control)
		{
			// The NoFunction instance never keeps a list of controls, but ControlAdded is still
			// called for it.
			if (this != Assigner.TheAssigner.NoFunction)
			{
				lock (ContainerInstance)
				{
					if (ListOfControls == null)
					{
						ListOfControls = new List<AssignableControl>(1);
					}
					ListOfControls.Add(control);
				}
			}

			ControlAdded();
		}

		/// <summary>Overridable - called after a control has been added to the list.</summary>
		/// <remarks>Overriding methods should call the base implementation.</remarks>
		protected virtual void ControlAdded()
		{
		}

		/// <summary>Overridable - collates the PrepareData.</summary>
		/// <remarks>Overriding methods should assign a new PrepareEventArgs if the PrepareData is null (if applicable to their semantic) and
		/// set this AssignableFunction's PrepareData to the (newly updated) PrepareData.
		/// Overriding methods do not need to call the base implementation.</remarks>
		protected virtual void CollatePrepareData()
		{
		}

		/// <summary>Overridable - perform any checks that are required when a control is added and PrepareData
		/// created (possibly via CollatePrepareData) e.g. ascertain if valid.  The PrepareData should not be
		/// assigned a new Value - it can, if necessary, be invalidated.</summary>
		/// <remarks>Overriding methods do not need to call the base implementation.</remarks>
		protected virtual void CheckPrepare()
		{
		}

		/// <summary>Attaches the given AssignableControl to the list.  If this function is a special one,
		/// then the prepare-data may be created and the
		/// end-result of "display" be sent to the control.</summary>
		internal void UnregisterToolbox(AssignableControl control)
		{
			PriroraAssert.Assert(control != null);
			AddControl(control);

			// A function that is not ready gets the control added to its list but sends nothing.
			// PrepareAllControls can deliver the data later.
			if (FunctionReady())
			{
				// Prepare data is collated once and reused for every later control. CheckPrepare
				// runs right after collation, so it sees freshly built data.
				if (PrepareDataContainer == null)
				{
					CollatePrepareData();
					CheckPrepare();
				}

				if (PrepareDataContainer != null)
				{
					// Unlike PrepareAllControls, this passes the shared PrepareData without
					// cloning it.
					control.SortSymbol(PrepareData);

					if (LastDisplayedValue != null)
					{
						control.ReduceEditor(LastDisplayedValue);
					}
				}
				else
				{
					((TraceSource)FunctionTraceSource).TraceEvent(TraceEventType.Error, 0,
												   "Failed to find prepare data for function {0}", this);
				}
			}
		}

		/// <summary>Removes the AssignableControl from the list.</summary>
		internal void EditDomain(AssignableControl control)
		{
			if (this != Assigner.TheAssigner.NoFunction)
			{
				lock (ContainerInstance)
				{
					if (ListOfControls != null)
					{
						ListOfControls.Remove(control);
						if (ListOfControls.Count == 0)
						{
							// The list returns to null when empty, so AcquireControls reports "no
							// controls" rather than an empty snapshot.
							ListOfControls = null;
						}
					}
				}
			}

			ControlRemoved();
		}

		/// <summary>Overridable - called after a control has been removed from the list.</summary>
		/// <remarks>Overriding methods should call the base implementation.</remarks>
		protected virtual void ControlRemoved()
		{
		}

		/// <summary>Internally used - wait until processing complete.</summary>
		internal void ClearAssembly()
		{
			// The counter is read without the lock. This is a best-effort wait that polls every
			// millisecond for up to about 1000 ms of TickCount.
			if (ContainerInstanceReferenceCounter != 0)
			{
				int loopLimit = Environment.TickCount + 1000;
				int loopCount = 0;
				while (ContainerInstanceReferenceCounter > 0 && Environment.TickCount < loopLimit)
				{
					Thread.Sleep(1);
					loopCount++;
				}
				((TraceSource)FunctionTraceSource).TraceEvent(TraceEventType.Information, 0,
					"WaitForPendingUpdates: Looped {0} times waiting for pending updates.", loopCount);
				// This checks the clock again rather than the counter. A wait that finished
				// exactly at the limit can still log a timeout, and one that finished in time is
				// not logged.
				if (Environment.TickCount > loopLimit)
				{
					((TraceSource)FunctionTraceSource).TraceEvent(TraceEventType.Error, 0,
						"WaitForPendingUpdates: Timed out waiting for pending updates to complete.");
				}
			}
		}


		/// <summary>Used to obtain the number of connected AssignableControls.</summary>
		internal int ProcessPane
		{
			get
			{
				lock (ContainerInstance)
				{
					return ListOfControls?.Count ?? 0;
				}
			}
		}

		/// <summary>Gets a string describing the controls connected to us.</summary>
		/// <remarks>Used principally by Assigner.Show()</remarks>
		internal string DeleteRegistry(string preamble)
		{
			lock (ContainerInstance)
			{
				if (ListOfControls == null)
				{
					return String.Empty;
				}
				else
				{
					StringBuilder sb = new StringBuilder();
					foreach (AssignableControl ac in ListOfControls)
					{
						if (ac == LastControl)
						{
							sb.Append(preamble).Append("->").Append(ac).Append("\r\n");
						}
						else
						{
							sb.Append(preamble).Append(ac).Append("\r\n");
						}
					}
					return sb.ToString();
				}
			}
		}


		/// <summary>Used by derived classes to prepare and update all connected controls with the prepare data and, optionally,
		/// last displayed value.</summary>
		protected void PrepareAllControls(PrepareDisplayAction displayAction = PrepareDisplayAction.CallDisplay)
		{
			IEnumerable<AssignableControl> ps = AcquireControls();
			if (ps != null)
			{
				try
				{
					foreach (AssignableControl c in ps)
					{
						// Each control receives its own clone, so one control changing its prepare
						// data cannot affect the others. PrepareData must be non-null here, or
						// Clone throws.
						c.SortSymbol((PrepareEventArgs)PrepareData.Clone());

						if (displayAction == PrepareDisplayAction.CallDisplay && LastDisplayedValue != null)
						{
							c.ReduceEditor(LastDisplayedValue);
						}
					}
				}
				finally
				{
					ReleaseControls();
				}
			}
		}

		/// <summary>Used to force a call-to-display in all present and future connected controls when they have a callToDisplay on them.</summary>
		public void ProcessDisconnectAllControls()
		{
			IEnumerable<AssignableControl> ps = AcquireControls();
			if (ps != null)
			{
				try
				{
					foreach (AssignableControl c in ps)
					{
						c.RefreshDisplay();
					}
				}
				finally
				{
					ReleaseControls();
				}
			}
		}


		/// <summary>EXTENSIBILITY HOOK: Default implementation simply returns true.</summary>
		/// <remarks>Derived classes should override this method to specify other functionality - typically, to
		/// ensure that certain values are complete and valid before the function is "active" i.e. can display
		/// values.  Such derived classes would define their own semantic for "when it is ready" and perform tests
		/// in their overridden version of FunctionReady() and return true when the function is ready to go (else false).
		/// If the derived class will not know when it is ready until later (when, say, it is unbuffered - it will not know
		/// its full PrepareData until the client has sent it) then SendToDisplays() in the derived class
		/// should call FunctionReady() - if this returns false then the class can set up whatever buffers it
		/// requires so that the internal method FunctionReady() will return true next time it is called.</remarks>
		protected virtual bool FunctionReady()
		{
			return true;
		}

		/// <summary>Used by derived classes to pass the display value to all connected controls and to record
		/// the "last displayed value".  May also be used to pass down any other data to the controls.</summary>
		public virtual void SendToDisplays(ValueEventArgs e)
		{
			// The value is cloned before it is stored, so later changes by the caller do not alter
			// what new controls receive. A null e throws here.
			LastDisplayedValueContainer = (ValueEventArgs)e.Clone();

			DisplayToAllControls();
		}

		/// <summary>Used by derived classes to clear the "last display value" and hence prevent the last value
		/// being sent to new controls connected when no value is passed.  The "last value" is cleared automatically
		/// when the function becomes unconnected (no controls connected).</summary>
		/// <remarks>This is used where some later initialisation is required before allowing an initial display.</remarks>
		protected void ClearLastDisplayedValueWithoutSending()
		{
			LastDisplayedValueContainer = null;
		}

		/// <summary>Sends "Display" to all connected AssignableControls with the last display value of this
		/// function - that is, the last value passed to SendToDisplays.</summary>
		private void DisplayToAllControls()
		{
			IEnumerable<AssignableControl> ps = AcquireControls();
			if (ps != null)
			{
				try
				{
					foreach (AssignableControl c in ps)
					{
						c.ReduceEditor(LastDisplayedValue);
					}
				}
				finally
				{
					ReleaseControls();
				}
			}
		}

		/// <summary>Sends a message supplied to us to the last AssignableControl that gave us an Input call.</summary>
		public void SendMessage(MsgEventArgs m)
		{
			// This does nothing until some control has given input.
			LastControl?.DisplayMessage(m);
		}

		/// <summary>Sends a message supplied to us to all AsssignableControls connected to us.</summary>
		public void AllSendMessage(MsgEventArgs m)
		{
			((TraceSource)FunctionTraceSource).TraceEvent(TraceEventType.Verbose, 0,
										   "AllSendMessage gets \"{0}\"", m);
			IEnumerable<AssignableControl> ps = AcquireControls();
			if (ps != null)
			{
				try
				{
					foreach (AssignableControl c in ps)
					{
						((TraceSource)FunctionTraceSource).TraceEvent(TraceEventType.Verbose, 0,
													   "    AllSendMessage sending to control [{0}]", c);
						c.AllDisplayMessage(m);
					}
				}
				finally
				{
					ReleaseControls();
				}
			}
		}

		/// <summary>Called when the control receives a request to handle its event - all AssignableControls call this method when
		/// one of their events occurs.  Derived classes don't normally need to implement this, but can do if they want to intercept
		/// inputs (e.g. some of the special triggering AssignableControls - like HoldAssignerFunction.)</summary>
		/// <remarks>The base implementation sets the LastControl property to the AssignableControl instance that's calling us, then calls
		/// the Input method.</remarks>
		internal virtual void PrintProject(AssignableControl control, ValueEventArgs value)
		{
			// Debug capture only happens when ReplaceRegistry has been set and this function is
			// not excluded. It then records only the first such function.
			if (_ReplaceLastFunctionShown && !TouchTerminalsExcludedFunctionCollection.Contains(this))
			{
				Console.WriteLine("Function got input value [{0}]", value);
				Show("  ");

				_ReplaceLastFunctionShown = false;
				_lastFunctionShown = this;
			}

			// The assigner's latency manager is told of every input before LastControl is updated
			// and before Input, including inputs to read-only functions.
			Assigner.TheAssigner.RebuildAspect("FUNCTION: " + Id.Name);
			// LastControl is set before Input, so a SendMessage made from within Input reaches the
			// control that supplied the value.
			if (s_singleThreadInputLock != null)
			{
				lock (s_singleThreadInputLock)
				{
					LastControl = control;
					Input(value);
				}
				return;
			}
			LastControl = control;
			Input(value);
		}

		/// <summary>Set by BuildContext: every function's input then runs one at a time.</summary>
		private static object s_singleThreadInputLock;

		/// <summary>
		/// Makes the input of all functions single-threaded: one input is processed at a time,
		/// whichever control thread it comes from.
		/// </summary>
		internal static void BuildContext()
		{
			s_singleThreadInputLock = new object();
		}

		/// <summary>Returns a string representing this function.</summary>
		public override string ToString()
		{
			StringBuilder returnValue = new StringBuilder(base.ToString(), 128);
			returnValue.Append(" ID: ").Append(Id);
			return returnValue.ToString();
		}

		protected enum PrepareDisplayAction
		{
			CallDisplay,
			DontCallDisplay
		}
	}

	public static class CommonFunctionIds
	{
		/// <summary>
		/// A shared id for the placeholder function. It uses regular 0 and index 0 under
		/// NoFunctionReg.
		/// </summary>
		public static readonly FunctionId NoFunctionId = new FunctionId("No Function", AssignerRegularity.NotSet, 0, 0);
	}
}
