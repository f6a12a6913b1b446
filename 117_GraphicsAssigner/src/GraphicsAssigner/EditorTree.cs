namespace GraphicsAssigner
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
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
	/// Assigns one function group to every control group in a range. The group comes from a
	/// feedback function while the feature is off, and from fixed settings while it is on.
	/// </summary>
	public class EditorTree
	{
		/// <summary>
		/// The Zero button ID
		/// </summary>
		private const int ZeroButton = 0;

		/// <summary>
		/// the default instance ID
		/// </summary>
		private const int OriginalInstance = 0;

		/// <summary>
		/// the trace source for this assigner
		/// </summary>
		public static readonly SeverityTraceSource ERRORLOG =
			new SeverityTraceSource("TileSelectedPathGroupAssigner", true);

		/// <summary>
		/// signals the assign thread that the state has changed
		/// </summary>
		private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

		/// <summary>
		/// the lock object for the settings
		/// </summary>
		private readonly object assignerLockObject = new object();

		/// <summary>
		/// the lock object for the state handed to the assign thread
		/// </summary>
		private readonly object handlerSet = new object();

		/// <summary>
		/// the list of control groups
		/// </summary>
        private readonly List<PaneSite> attrMap;

		/// <summary>
		/// the BC of the function group to assign
		/// </summary>
        private string attributesDir;

		/// <summary>
		/// the regularity of the function group to assign
		/// </summary>
        private AssignerRegularity pdo;

		/// <summary>
		/// the instance of the function group to assign
		/// </summary>
        private int execPdo;

		/// <summary>
		/// the input AutoEventAssignerControl device
		/// </summary>
        private readonly AutoEventAssignerControl priorityByHandler;

		/// <summary>
		/// the BC used with the feedback values while the function is off
		/// </summary>
        private readonly string ptHandler;

		/// <summary>
		/// the regularity to assign while the function is on
		/// </summary>
        private readonly AssignerRegularity commendDock;

		/// <summary>
		/// the function group to assign when there is no regularity
		/// </summary>
		private readonly FunctionGroupId functionGroupId;

		/// <summary>
		/// the instance to assign while the function is on
		/// </summary>
		private readonly int packageImpl;

		/// <summary>
		/// the BC to assign while the function is on
		/// </summary>
		private readonly string theResult;

		/// <summary>
		/// whether the function is on or not
		/// </summary>
		private bool activeHandler;

		/// <summary>
		/// the last regularity received from the feedback
		/// </summary>
		private AssignerRegularity feedbackTheRequestGid;

		/// <summary>
		/// the last instance received from the feedback
		/// </summary>
		private int lastTiles = -1;

		/// <summary>
		/// the state handed to the assign thread
		/// </summary>
		private ToolbarInvoker snot;

		/// <summary>
		/// Initializes a new instance of the EditorTree class
		/// </summary>
		/// <param name="bhRpType">
		/// the base part of the control group ids
		/// </param>
		/// <param name="cs">
		/// The control system
		/// </param>
		/// <param name="gs">
		/// the group start
		/// </param>
		/// <param name="ge">
		/// the group end
		/// </param>
		/// <param name="biRnOverride">
		/// the BC used with the feedback values while the function is off
		/// </param>
		/// <param name="aBc">
		/// the BC to assign while the function is on
		/// </param>
		/// <param name="pdoToUnassign">
		/// the regularity to assign while the function is on
		/// </param>
		/// <param name="handlerHs">
		/// the instance to assign while the function is on
		/// </param>
		/// <param name="rpId">
		/// the function providing the feedback
		/// </param>
		/// <param name="bc">
		/// the function group to assign when there is no regularity
		/// </param>
		public EditorTree(string bhRpType, AssignerRegularity cs, int gs, int ge, string biRnOverride, string aBc, AssignerRegularity pdoToUnassign, int handlerHs, NetworkFunctionId rpId, FunctionGroupId bc = null)
		{
			// some initial variables common to all the tiles
            this.attrMap = new List<PaneSite>(1 + ge - gs);
			// The range includes both ends. Example: gs 2 and ge 4 give three control groups,
			// matching the list capacity 1 + ge - gs. If ge is below gs, the list is empty.
			for (int ri = gs; ri <= ge; ri++)
			{
				ControlGroupId cg = new ControlGroupId(bhRpType, cs, ri, 0);
				PaneSite receiver = Singleton<ToolbarStack>.Instance.ProcessQueue(cg);
				if (receiver == null)
				{
					ERRORLOG.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", cg);
					// A missing control group stops construction, so attrMap never holds null
					// entries.
					throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " + cg);
				}
                this.attrMap.Add(receiver);
			}
            this.ptHandler = biRnOverride;
			this.packageImpl = handlerHs;
            this.attributesDir = biRnOverride;
            this.commendDock = pdoToUnassign;
			this.functionGroupId = bc;
            this.theResult = aBc;
            this.activeHandler = false;

			// start the event handling thread
			Thread assignerThread = new Thread(this.PerformInvoker)
			                        {
			                        	IsBackground = true,
			                        	Name = string.Format("TileSelectedPathGroupAssigner {0} Assign Thread", bhRpType)
			                        };
			ControlProviderPaneSite.DisconnectServer(assignerThread);
			assignerThread.Start();

			// we always need the AutoEventAssignerControl device at the least, to assign to
            this.priorityByHandler = new AutoEventAssignerControl("Automatic", AssignerRegularity.Boolean, 0, 0);
            this.priorityByHandler.DisplayChanged += this.AcceptAcknowledge;
            // Feedback can arrive as soon as this call returns, so the thread and the fields above
            // must be ready first.
            Assigner.TheAssigner.AssignById(this.priorityByHandler, rpId, rpId.Location);
		}

		/// <summary>
		/// Toggle the TileGroup feedback function
		/// </summary>
		/// <param name="on">
		/// Whether or not the functionality should be on
		/// </param>
		public void IncreasePane(bool on)
		{
			// Repeating the same on or off value does nothing.
			if (this.activeHandler == on)
			{
				return;
			}

			if (on)
			{
				lock (this.assignerLockObject)
				{
					this.activeHandler = on;
					this.execPdo = this.packageImpl;
					this.pdo = this.commendDock;
					this.attributesDir = this.theResult;
				}
				this.ToggleConnection();
				return;
			}

			lock (this.assignerLockObject)
			{
				// Turning off goes back to the last feedback values, or -1 and the default
				// regularity if no feedback has arrived yet.
				this.activeHandler = on;
				this.execPdo = this.lastTiles;
				this.pdo = this.feedbackTheRequestGid;
				this.attributesDir = this.ptHandler;
			}

			this.ToggleConnection();
		}

		/// <summary>
		/// Event handler for the feedback event
		/// </summary>
		/// <param name="sender">
		/// the sender of the event
		/// </param>
		/// <param name="e">
		/// the event args
		/// </param>
		private void AcceptAcknowledge(object sender, ValueEventArgs e)
		{
			RegularityRegularValueEventArgs re = e as RegularityRegularValueEventArgs;
			// Feedback equal to the last pair is ignored. Changed feedback is always saved, but it
			// only triggers an assignment while the feature is off.
			if (re == null)
			{
				return;
			}

			lock (this.assignerLockObject)
			{
				if (re.Regularity != this.feedbackTheRequestGid || re.Regular != this.lastTiles)
				{
					this.feedbackTheRequestGid = re.Regularity;
					this.lastTiles = re.Regular;
					if (!this.activeHandler)
					{
						this.pdo = this.feedbackTheRequestGid;
						this.execPdo = this.lastTiles;
						this.ToggleConnection();
					}
				}
			}
		}

		/// <summary>
		/// Tell the other thread that the setting has changed
		/// </summary>
		private void ToggleConnection()
		{
			// snot is written under handlerSet here and read under handlerSet in
			// PerformInvoker.
			lock (this.handlerSet)
			{
				// copy fresh data to our thread
				this.snot.functionAssign = this.pdo;
				this.snot.idMap = this.execPdo;
				this.snot.idInstance = this.attributesDir;
			}
			this.assignEvent.Set();
		}

		/// <summary>
		/// Manage the assignment of the control
		/// </summary>
		private void PerformInvoker()
		{
			ControlProviderPaneSite.DisconnectServer();

			ToolbarInvoker clientSnot = default(ToolbarInvoker);
			while (this.assignEvent.WaitOne())
			{
				try
				{
					lock (this.handlerSet)
					{
						clientSnot.CopyFrom(this.snot);
					}
					FunctionGroupId e = null;
					// A regularity equal to OriginalInstance (0) means the fixed functionGroupId
					// is used instead of building one from the snapshot.
					if (clientSnot.functionAssign == OriginalInstance)
					{
						e = this.functionGroupId;
					}
					else
					{
						e = new FunctionGroupId(clientSnot.idInstance, clientSnot.functionAssign, clientSnot.idMap, 0);
					}
					
					// if we got a null function group id by now, we need to unassign
					if (e == null)
					{
						foreach (PaneSite receiver in this.attrMap)
						{
							Singleton<ToolbarStack>.Instance.HideSelection(receiver);
						}
						continue;
					}
					
					// A group that cannot be found is logged and the control groups keep their
					// current assignment.
					ComponentSet fg = Singleton<ToolbarStack>.Instance.UncheckWindow(e);
					if (fg != null)
					{
						foreach (PaneSite receiver in this.attrMap)
						{
							Singleton<ToolbarStack>.Instance.CopyCommand(receiver, fg);
						}
					}
					else
					{
						ERRORLOG.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", e);
					}
				}
				catch (Exception ex)
				{
					ERRORLOG.TraceEvent(TraceEventType.Error, 0, ex.Message);
				}
			}
		}

		/// <summary>
		/// the state handed to the assign thread
		/// </summary>
		private struct ToolbarInvoker
		{
			/// <summary>
			/// the regularity of the function group
			/// </summary>
			public AssignerRegularity functionAssign;

			/// <summary>
			/// the instance of the function group
			/// </summary>
			public int idMap;

			/// <summary>
			/// the BC of the function group
			/// </summary>
			public string idInstance;

			/// <summary>
			/// copies the state
			/// </summary>
			/// <param name="from">
			/// the state to copy
			/// </param>
			public void CopyFrom(ToolbarInvoker from)
			{
				this.functionAssign = from.functionAssign;
				this.idMap = from.idMap;
				this.idInstance = from.idInstance;
			}
		}
	}
}
