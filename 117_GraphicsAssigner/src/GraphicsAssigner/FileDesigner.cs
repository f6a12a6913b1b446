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
	using System.Threading;
	using Utils;

	/// <summary>
	/// Assigns one of two fixed function groups to one control group, depending on whether the
	/// control is on the toolbar and on the selection options' enable state.
	/// </summary>
	public class FileDesigner
	{
		/// <summary>
		/// the trace source for this assigner
		/// </summary>
		public static readonly SeverityTraceSource ERRORLOG = new SeverityTraceSource("TileStaticGroupAssigner", true);

		/// <summary>
		/// signals the assign thread that the state has changed
		/// </summary>
		private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

		/// <summary>
		/// the TileGroup
		/// </summary>
		private readonly PaneSite selBar;

		/// <summary>
		/// the BC to assign while the control is not on the toolbar
		/// </summary>
		private readonly string filename;

		/// <summary>
		/// the regularity to assign while the control is not on the toolbar
		/// </summary>
		private readonly AssignerRegularity instanceFormatOption;

		/// <summary>
		/// the instance to assign while the control is not on the toolbar
		/// </summary>
		private readonly int originalInstance;

		/// <summary>
		/// the device id to assign while the control is not on the toolbar
		/// </summary>
		private readonly int outputFormat;

		/// <summary>
		/// the BC to assign while the control is on the toolbar
		/// </summary>
		private readonly string comboInstance;

		/// <summary>
		/// the regularity to assign while the control is on the toolbar
		/// </summary>
		private readonly AssignerRegularity fileExtensionFormat;

		/// <summary>
		/// the instance to assign while the control is on the toolbar
		/// </summary>
		private readonly int handlerPaneImpl;

		/// <summary>
		/// the device id to assign while the control is on the toolbar
		/// </summary>
		private readonly int userControlFound;

		/// <summary>
		/// whether the control is on the toolbar
		/// </summary>
		private bool actionAssociated;

		/// <summary>
		/// the state handed to the assign thread
		/// </summary>
		private OptionsManager snot;

		/// <summary>
		/// the lock object
		/// </summary>
		private readonly object dataMap = new object();

		/// <summary>
		/// the selection options whose enable state decides the assignment
		/// </summary>
		private readonly SelectionOptions previousUserData;

		/// <summary>
		/// Initializes a new instance of the FileDesigner class
		/// </summary>
		/// <param name="bh">
		/// The base part of the control group id
		/// </param>
		/// <param name="cs">
		/// The control system
		/// </param>
		/// <param name="gs">
		/// the start tile
		/// </param>
		/// <param name="ge">
		/// the end tile
		/// </param>
		/// <param name="dontChangeBc">
		/// the BC to assign while the control is not on the toolbar
		/// </param>
		/// <param name="pdoOnBc">
		/// the regularity to assign while the control is not on the toolbar
		/// </param>
		/// <param name="comboBc">
		/// the instance to assign while the control is not on the toolbar
		/// </param>
		/// <param name="comboPi">
		/// the device id to assign while the control is not on the toolbar
		/// </param>
		/// <param name="pdoName">
		/// the BC to assign while the control is on the toolbar
		/// </param>
		/// <param name="dontChangePi">
		/// the regularity to assign while the control is on the toolbar
		/// </param>
		/// <param name="on">
		/// the instance to assign while the control is on the toolbar
		/// </param>
		/// <param name="the">
		/// the device id to assign while the control is on the toolbar
		/// </param>
		/// <param name="dataMap">
		/// the selection options whose enable state decides the assignment
		/// </param>
		public FileDesigner(string bh, AssignerRegularity cs, int gs, int ge, string dontChangeBc, AssignerRegularity pdoOnBc, int comboBc, int comboPi, string pdoName, AssignerRegularity dontChangePi, int on, int the, SelectionOptions dataMap = null)
		{
            // Null falls back to the shared Builder.ContainerActionRect options.
            previousUserData = dataMap ?? Builder.ContainerActionRect;

			// gs and ge go into a single ControlGroupId, so this addresses one group, not a range.
			ControlGroupId cg = new ControlGroupId(bh, cs, gs, ge);
			this.selBar = Singleton<ToolbarStack>.Instance.ProcessQueue(cg);
			if (this.selBar == null)
			{
				ERRORLOG.TraceEvent(TraceEventType.Error, 0, "TileSelectedPathGroupAssigner: Cannot find control group {0}", cg);
				throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " + cg);
			}
			this.filename = dontChangeBc;
			this.instanceFormatOption = pdoOnBc;
			this.originalInstance = comboBc;
			this.outputFormat = comboPi;
			this.comboInstance = pdoName;
			this.fileExtensionFormat = dontChangePi;
			this.handlerPaneImpl = on;
			this.userControlFound = the;
			Thread assignerThread = new Thread(this.UncheckAddin)
			                        {
			                        	IsBackground = true,
			                        	Name = string.Format("TileStaticGroupAssigner {0} Assign Thread", bh)
			                        };
			ControlProviderPaneSite.DisconnectServer(assignerThread);
			// The thread must be waiting before the initial ToggleConnection below, or the first
			// assignment would never run.
			assignerThread.Start();
			this.actionAssociated = false;
			this.previousUserData.AttributeSetting += this.Exit;
			// Pushes the starting state (not on toolbar) so the control group is assigned once at
			// construction, with no need to wait for an event.
			this.ToggleConnection();
		}

		/// <summary>
		/// Tell the device whether the control is on the toolbar
		/// </summary>
		/// <param name="match">
		/// Whether the control is on the toolbar
		/// </param>
		public void UnregisterProcess(bool match)
		{
			// The same value again does nothing.
			if (this.actionAssociated == match)
			{
				return;
			}
			this.actionAssociated = match;
			this.ToggleConnection();
		}

		/// <summary>
		/// Handle a change of the selection options
		/// </summary>
		/// <param name="sender">
		/// the device that caused it
		/// </param>
		/// <param name="e">
		/// the event args
		/// </param>
		private void Exit(object sender, EventArgs e)
		{
			this.ToggleConnection();
		}

		/// <summary>
		/// Tell the other thread that the setting has changed
		/// </summary>
		private void ToggleConnection()
		{
			lock (this.dataMap)
			{
				if (this.actionAssociated)
				{
					this.snot.comboFormatValid = this.comboInstance;
					this.snot.userInstance = this.fileExtensionFormat;
					this.snot.addHandler = this.handlerPaneImpl;
					this.snot.comboInstance = this.userControlFound;
					// On the toolbar the enable state is forced to Unknown, so the toolbar group
					// is always assigned regardless of the selection options.
					this.snot.userData = ImageAttribute.Unknown;
				}
				else
				{
					this.snot.comboFormatValid = this.filename;
					this.snot.userInstance = this.instanceFormatOption;
					this.snot.addHandler = this.originalInstance;
					this.snot.comboInstance = this.outputFormat;
					// Off the toolbar the group is assigned only while EnableState is Unknown; any
					// other state leaves the control group unassigned.
					this.snot.userData = this.previousUserData.EnableState;
				}
			}

			this.assignEvent.Set();
		}

		/// <summary>
		/// Manage the assignment of the control
		/// </summary>
		private void UncheckAddin()
		{
			ControlProviderPaneSite.DisconnectServer();
			OptionsManager clientSnot = default(OptionsManager);
			while (this.assignEvent.WaitOne())
			{
				try
				{
					// Copy under the same lock used by ToggleConnection, then do the assignment
					// without holding the lock.
					lock (this.dataMap)
					{
						clientSnot.RebuildStore(this.snot);
					}
					if (clientSnot.userData == ImageAttribute.Unknown)
					{
						FunctionGroupId fgId = new FunctionGroupId(clientSnot.comboFormatValid, clientSnot.userInstance, clientSnot.addHandler, clientSnot.comboInstance);
						ComponentSet fg = Singleton<ToolbarStack>.Instance.UncheckWindow(fgId);
						if (fg != null)
						{
							Singleton<ToolbarStack>.Instance.CopyCommand(this.selBar, fg);
						}
						else
						{
							// A missing group is logged and the control group keeps its previous
							// assignment.
							ERRORLOG.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", fgId);
						}
					}
					else
					{
						Singleton<ToolbarStack>.Instance.HideSelection(this.selBar);
					}
				}
				catch (Exception e)
				{
					ERRORLOG.TraceEvent(TraceEventType.Error, 0, e.Message);
				}
			}
		}

		/// <summary>
		/// the state handed to the assign thread
		/// </summary>
		private struct OptionsManager
		{
			/// <summary>
			/// the BC of the function group
			/// </summary>
			public string comboFormatValid;

			/// <summary>
			/// the regularity of the function group
			/// </summary>
			public AssignerRegularity userInstance;

			/// <summary>
			/// the instance of the function group
			/// </summary>
			public int addHandler;

			/// <summary>
			/// the device id of the function group
			/// </summary>
			public int comboInstance;

			/// <summary>
			/// the enable state deciding whether to assign
			/// </summary>
			public ImageAttribute userData;

			/// <summary>
			/// copies the state
			/// </summary>
			/// <param name="that">
			/// the state to copy
			/// </param>
			public void RebuildStore(OptionsManager that)
			{
				this.comboFormatValid = that.comboFormatValid;
				this.userInstance = that.userInstance;
				this.comboInstance = that.comboInstance;
				this.addHandler = that.addHandler;
				this.userData = that.userData;
			}
		}
	}
}
