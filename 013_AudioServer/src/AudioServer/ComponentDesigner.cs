/*
 * Holds the settings of one transmission mode as a processing block and decides when its functions
 * reach the hardware side. It compares its own mode with a shared active-mode source. Function
 * updates raise change events only while the two match, and when the active mode changes, the
 * whole set of stored values is replayed. It also owns four inhibit flags and forwards path-live
 * state changes to any ViewTable functions it contains.
 */
using System;
using System.Linq;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	internal class ComponentDesigner : ProcessingBlock
	{
		private readonly TransmissionMode transmissionMode;
		private readonly IconResolver activeModeSource;
		/// <summary>
		/// Registered once through CloseControl; it stays null until then, which makes AddNetwork
		/// false.
		/// </summary>
		private DeviceDictionary pathLiveState;

		private readonly ActivatorStack busToneInhibitFunction;
		private readonly ActivatorStack busIdentInhibitFunction;
		private readonly ActivatorStack busTalkbackInhibitFunction;
		private readonly ActivatorStack pathInputToneInhibitFunction;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("TransmissionModeSettingsBlock");

		/// <summary>
		/// Each label set runs from shortest to longest and is handed to the function's assigner
		/// along with its control name.
		/// </summary>
		private readonly static string[] busToneInhibitNames = new string[] { "Tn-" , "InhibitTn"   , "Inhibit Bus Tone"       };
		private readonly static string[] busIdentInhibitNames = new string[] { "Id-" , "InhibitId"   , "Inhibit Bus Ident"      };
		private readonly static string[] busTalkbackInhibitNames = new string[] { "TB-" , "InhibitTB"   , "Inhibit Bus Talkback"   };
		private readonly static string[] pathInputToneInhibitNames = new string[] { "ITn-", "InhibitIpTn", "Inhibit Path Input Tone" };


		public ComponentDesigner(TransmissionMode mode, AssignerRegularity regularity, int index, AutoSection autoSection = AutoSection.PathLive | AutoSection.PathLive) : base(regularity, index, autoSection, LedColourType.Yellow, true, false)
		{
			this.transmissionMode = mode;
			// Obtained per regularity and index; its syncObjectCount event triggers the replay in
			// RaiseAllIfActive.
			this.activeModeSource = TempestCentreSection.EarlyAccess.InsertControl.AddCommand(regularity, index);
			this.activeModeSource.syncObjectCount += this.OnActiveModeChanged;

			// The mode, cast to int by DeployDeployment, is passed as the mode argument of every
			// function, so the four flags are tied to this block's mode; each starts false.
			this.StoreFunction(this.busToneInhibitFunction = new ActivatorStack("TransmissionModeBusToneInhibit"        , regularity, index, this.DeployDeployment, busToneInhibitNames ,                                               BoolValueEventArgs.False, this), null);
			this.StoreFunction(this.busIdentInhibitFunction = new ActivatorStack("TransmissionModeBusIdentInhibit"       , regularity, index, this.DeployDeployment, busIdentInhibitNames, BoolValueEventArgs.False, this), null);
			this.StoreFunction(this.busTalkbackInhibitFunction = new ActivatorStack("TransmissionModeBusTalkbackInhibit"    , regularity, index, this.DeployDeployment, busTalkbackInhibitNames ,                                               BoolValueEventArgs.False, this), null);
			this.StoreFunction(this.pathInputToneInhibitFunction = new ActivatorStack("TransmissionModePathInputToneInhibit", regularity, index, this.DeployDeployment, pathInputToneInhibitNames,                                               BoolValueEventArgs.False, this), null);
		}

		public TransmissionMode FreeTemplate { get { return this.transmissionMode; } }
		protected int DeployDeployment { get { return (int)this.transmissionMode; } }

		/// <summary>
		/// True only while the shared source reports this block's mode; every function checks it
		/// before raising its change event.
		/// </summary>
		public bool ReduceClient { get { return this.transmissionMode == this.activeModeSource.OpenMemory; } }

		public ActivatorStack BusToneInhibitFunction { get { return this.busToneInhibitFunction; } }
		public ActivatorStack BusIdentInhibitFunction { get { return this.busIdentInhibitFunction; } }
		public ActivatorStack BusTalkbackInhibitFunction { get { return this.busTalkbackInhibitFunction; } }
		public ActivatorStack PathInputToneInhibitFunction { get { return this.pathInputToneInhibitFunction; } }

		public bool AddNetwork { get { return this.pathLiveState != null && this.pathLiveState.AddNetwork; } }

		/// <summary>
		/// Accepts only the first state; a second call is logged as an error and leaves the first
		/// registration and its event handler in place.
		/// </summary>
		public void CloseControl(DeviceDictionary state)
		{
			if (this.pathLiveState == null)
			{
				this.pathLiveState = state;
				this.pathLiveState.nodeDisposed += this.OnPathLiveStateChanged;
			}
			else { trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to register IHasPathLiveState object but one is already registered."); }
		}

		/// <summary>
		/// When the mode becomes active, every TeltanexContext function raises its change event, so
		/// the monitor picks up all stored values at once. An inactive block raises nothing.
		/// </summary>
		private void RaiseAllIfActive()
		{
			if (this.ReduceClient)
			{
				foreach (TeltanexContext function in this.AllGenericFunctions.OfType<TeltanexContext>()) { function.FindDevice(); }
			}
		}

		/// <summary>
		/// Runs when the registered path-live state raises nodeDisposed, asking every ViewTable
		/// function to publish again.
		/// </summary>
		private void OnPathLiveStateChanged(object sender, EventArgs e)
		{
			foreach (ViewTable function in this.AllGenericFunctions.OfType<ViewTable>()) { function.PublishActivator(); }
		}

		private void OnActiveModeChanged(object sender, EventArgs e)
		{
			this.RaiseAllIfActive();
		}
	}
}
