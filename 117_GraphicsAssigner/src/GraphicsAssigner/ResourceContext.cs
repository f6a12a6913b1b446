namespace GraphicsAssigner
{
	using System;
	using System.Diagnostics;
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.GenericFunction;
	using PRIRORA.UtilsLib;
	using AssignerGroups;
	using Project;
	using ConnectivityDiscovery;
	using System.Threading;
	using PRIRORA.UIConfig;
	using Utils;

	/// <summary>
	/// Keeps one control group on one of three function groups, or unassigned, from the keyboard,
	/// keypad lock, tile lock and selection options state. Event handlers only snapshot that state;
	/// a background thread does the assignment.
	/// </summary>
	public class ResourceContext
	{
        /// <summary>
        /// the trace source for this assigner
        /// </summary>
        public static readonly SeverityTraceSource ERRORLOG = new SeverityTraceSource("TileKeypadGroupAssigner", true);

		/// <summary>
		/// signals the assign thread that the state has changed
		/// </summary>
		private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

		/// <summary>
		/// the lock object
		/// </summary>
		private readonly object assignerLockObject = new object();

		/// <summary>
		/// the control group
		/// </summary>
		private readonly ControlGroupId cg;

		/// <summary>
		/// the function group assigned while the keyboard is visible and the keypad is not locked
		/// </summary>
		private readonly FunctionGroupId outputFg;

		/// <summary>
		/// the function group assigned while the tile is locked
		/// </summary>
		private readonly FunctionGroupId inputFg;

		/// <summary>
		/// the function group assigned otherwise
		/// </summary>
		private readonly FunctionGroupId inputControlFg;

		/// <summary>
		/// whether the keyboard is visible or not
		/// </summary>
		private bool poweredChangedStatus;

		/// <summary>
		/// whether the tile is locked or not
		/// </summary>
		private bool keyboardPresent;

		/// <summary>
		/// whether the KeypadLockMode is available or not
		/// </summary>
		private OutputValidity poweredChanged;

		/// <summary>
		/// whether the KeypadLockMode is enabled or not
		/// </summary>
		private bool keyboardAttach;

		/// <summary>
		/// the state handed to the assign thread
		/// </summary>
		private PageStream snot;

        /// <summary>
        /// the selection options whose enable state decides the assignment
        /// </summary>
        private readonly SelectionOptions displayTemplate;

		/// <summary>
		/// Initializes a new instance of the ResourceContext class
		/// </summary>
		/// <param name="cg">
		/// The control group
		/// </param>
		/// <param name="outputFg">
		/// The function group assigned while the keyboard is visible and the keypad is not locked
		/// </param>
		/// <param name="inputFg">
		/// The function group assigned while the tile is locked
		/// </param>
		/// <param name="inputControlFg">
		/// The function group assigned otherwise
		/// </param>
		/// <param name="displayTemplate">
		/// The selection options whose enable state decides the assignment
		/// </param>
		public ResourceContext(ControlGroupId cg, FunctionGroupId outputFg, FunctionGroupId inputFg, FunctionGroupId inputControlFg, SelectionOptions displayTemplate = null)
		{
			// A null argument falls back to the shared Builder.ContainerActionRect options, so
			// every later read of displayTemplate goes to a non-null object.
			if (displayTemplate == null)
			{
				displayTemplate = Builder.ContainerActionRect;
			}
			this.displayTemplate = displayTemplate;
			this.cg = cg;
			this.outputFg = outputFg;
			this.inputFg = inputFg;
			this.inputControlFg = inputControlFg;
			// The thread is started before any listener is hooked up, so events raised during the
			// rest of construction find a thread already waiting on assignEvent.
			Thread assignerThread = new Thread(this.PerformContext) { IsBackground = true, Name = string.Format("TileKeypadGroupAssigner {0} Assign Thread", cg.Name) };
			ControlProviderPaneSite.DisconnectServer(assignerThread);
			assignerThread.Start();
			this.displayTemplate.AttributeSetting += this.ServiceReply;
			AutoEventAssignerControl keyboardListener = new AutoEventAssignerControl(cg.Name + ".KeyboardVisibleListener", AssignerRegularity.Boolean, 0, 0);
			keyboardListener.DisplayChanged += this.OrthogonalObjectService;
			Assigner.TheAssigner.AssignByName(keyboardListener, "Keyboard.Visible", AssignerRegularity.BooleanOutput, 0, 0, AssignerFunctionLocation.Gui);
			// KeypadLockMode counts as unusable until a prepare event reports it valid, so a lock
			// value that arrives early is ignored.
			this.poweredChanged = OutputValidity.Unconnected;
			this.keyboardAttach = false;
			AutoEventAssignerControl keypadLockListener = new AutoEventAssignerControl(cg.Name + ".KeypadLockToUserKeysListener", AssignerRegularity.Boolean, 0, 0);
			keypadLockListener.PrepareChanged += this.KeypadLockPrepared;
			keypadLockListener.DisplayChanged += this.Exit;
			Assigner.TheAssigner.AssignByName(keypadLockListener, "KeypadLockMode", AssignerRegularity.Switch, 0, 0, AssignerFunctionLocation.Console);
		}

		/// <summary>
		/// Handle a change of the selection options
		/// </summary>
		/// <param name="sender">
		/// The sender of the event
		/// </param>
		/// <param name="e">
		/// The event parameters
		/// </param>
		private void ServiceReply(object sender, EventArgs e)
		{
			this.ConnectAggregatePane();
		}

		/// <summary>
		/// Whether the keyboard is visible or not
		/// </summary>
		/// <param name="sender">
		/// The sender of the event
		/// </param>
		/// <param name="e">
		/// The event parameters
		/// </param>
		private void OrthogonalObjectService(object sender, ValueEventArgs e)
		{
			// Values that are not LedValueEventArgs are dropped and the visibility flag keeps its
			// last value.
			LedValueEventArgs lea = e as LedValueEventArgs;
			if (lea == null)
			{
				return;
			}

			this.poweredChangedStatus = lea.LedStatus == LedStatus.Active;
			// While the tile is locked the keyboard does not change the assignment, so no signal
			// is sent; the new value is picked up at the next unlock.
			if (!this.keyboardPresent)
			{
				this.ConnectAggregatePane();
			}
		}

		/// <summary>
		/// Whether the KeypadLockMode is available or not
		/// </summary>
		/// <param name="sender">
		/// The sender of the event
		/// </param>
		/// <param name="e">
		/// The event parameters
		/// </param>
		private void KeypadLockPrepared(object sender, PrepareEventArgs e)
		{
			// Only saved here; the next value event consults it before accepting a lock state.
			this.poweredChanged = e.OutputValid;
		}

		/// <summary>
		/// Whether the KeypadLockMode is enabled or not
		/// </summary>
		/// <param name="sender">
		/// The sender of the event
		/// </param>
		/// <param name="e">
		/// The event parameters
		/// </param>
		private void Exit(object sender, ValueEventArgs e)
		{
			LedValueEventArgs lea = e as LedValueEventArgs;
			if (lea == null)
			{
				return;
			}
			// While the lock mode is not Valid, keyboardAttach keeps its previous value, which
			// starts as false.
			if (this.poweredChanged == OutputValidity.Valid)
			{
				this.keyboardAttach = lea.LedStatus == LedStatus.Active;
			}
			if (!this.keyboardPresent)
			{
				this.ConnectAggregatePane();
			}
		}

		/// <summary>
		/// Lock or unlock the tile
		/// </summary>
		/// <param name="lockTile">
		/// Whether the tile is locked or not
		/// </param>
		public void ToggleConnection(bool lockTile)
		{
			// Setting the same value again sends no signal to the thread.
			if (this.keyboardPresent == lockTile)
			{
				return;
			}
			this.keyboardPresent = lockTile;
			this.ConnectAggregatePane();
		}

		/// <summary>
		/// Tell the other thread that the setting has changed
		/// </summary>
		private void ConnectAggregatePane()
		{
			// Event threads write snot under this lock and the assign thread reads it under the
			// same lock, so the thread never sees a half-written snapshot.
			lock (this.assignerLockObject)
			{
				this.snot.poweredChanged = this.keyboardPresent;
				this.snot.poweredChangedStatus = this.poweredChangedStatus;
				this.snot.keyboardAttach = this.keyboardAttach;
				// A locked tile stores Unknown here, but the thread tests the lock flag first, so
				// that value is never used to decide anything.
				this.snot.tileAssignerAssign = this.keyboardPresent
				                       ? ImageAttribute.Unknown
				                       : this.displayTemplate.EnableState;
			}

			// AutoResetEvent merges several Sets that arrive before the thread wakes into one
			// pass, which still reads the latest snapshot.
			this.assignEvent.Set();
		}

		/// <summary>
		/// Manage the assignment of the control
		/// </summary>
		private void PerformContext()
		{
			ControlProviderPaneSite.DisconnectServer();
			PageStream clientSnot = default(PageStream);
			// Runs for the life of the process; the thread is a background thread and does not
			// keep the process alive.
			while (this.assignEvent.WaitOne())
			{
				try
				{
					lock (this.assignerLockObject)
					{
						// Copy under the lock, then do the slow assignment outside it, so event
						// handlers are never blocked by ToolbarStack calls.
						clientSnot.SearchFrame(this.snot);
					}
					if (clientSnot.poweredChanged)
					{
						Singleton<ToolbarStack>.Instance.CopyCommand(this.cg, this.inputFg);
					}
					else
					{
						// Any enable state other than Unknown leaves the control group unassigned.
						if (clientSnot.tileAssignerAssign == ImageAttribute.Unknown)
						{
							// This reads the copied clientSnot.keyboardAttach, so the decision
							// uses one consistent snapshot.
							if (clientSnot.poweredChangedStatus && !clientSnot.keyboardAttach)
							{
								Singleton<ToolbarStack>.Instance.CopyCommand(this.cg, this.outputFg);
							}
							else
							{
								Singleton<ToolbarStack>.Instance.CopyCommand(this.cg, this.inputControlFg);
							}
						}
						else
						{
							Singleton<ToolbarStack>.Instance.HideSelection(this.cg);
						}
					}
				}
				catch (Exception ex)
				{
					// The exception is logged and the loop continues, so one failed assignment
					// does not end the thread.
					ResourceContext.ERRORLOG.TraceEvent(TraceEventType.Error, 0, ex.Message);
				}
			}
		}

		/// <summary>
		/// the state handed to the assign thread
		/// </summary>
		private struct PageStream
		{
			/// <summary>
			/// whether the tile is locked or not
			/// </summary>
			public bool poweredChanged;

			/// <summary>
			/// whether the keyboard is visible or not
			/// </summary>
			public bool poweredChangedStatus;

			/// <summary>
			/// whether the KeypadLockMode is enabled or not
			/// </summary>
			public bool keyboardAttach;

			/// <summary>
			/// the enable state of the selection options
			/// </summary>
			public ImageAttribute tileAssignerAssign;

			/// <summary>
			/// copy the state
			/// </summary>
			/// <param name="that">
			/// the state
			/// </param>
			public void SearchFrame(PageStream that)
			{
				this.poweredChanged = that.poweredChanged;
				this.poweredChangedStatus = that.poweredChangedStatus;
				this.tileAssignerAssign = that.tileAssignerAssign;
				this.keyboardAttach = that.keyboardAttach;
			}
		}
	}
}
