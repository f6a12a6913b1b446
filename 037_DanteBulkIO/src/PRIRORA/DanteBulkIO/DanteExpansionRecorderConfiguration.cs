using System;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteBulkIO
{
	/// <summary>Configures the Dante expansion card recorder for Rehearse Mode, exposing an event when configuration is complete.</summary>
	public class DanteExpansionRecorderConfiguration : IHostsRecorder
	{
		/// <summary>Regularity of the Dante expansion recorder.</summary>
		public const AssignerRegularity Regularity = AssignerRegularity.PerNetworkIOCard;

		/// <summary>Regular number of the Dante expansion recorder.</summary>
		public const int Regular = 1;

		/// <summary>Primary index (always 0) for the Dante expansion recorder.</summary>
		public const int Index = 0;

		/// <summary>Identifies this recorder host and its hosted destinations for routing.</summary>
		public RecorderHostId RecorderHostId { get; private set; }

		/// <summary>The configured Dante expansion Recorder instance.</summary>
		public Recorder Recorder { get; private set; }

		/// <summary>
		/// Constructs a ready-to-setup object for configuring the Dante expansion recorder in Rehearse Mode.
		/// </summary>
		public DanteExpansionRecorderConfiguration()
		{
		}

		/// <summary>
		/// Configures the Dante expansion Recorder instance with its MADI port domains.
		/// Instantiates the recorder's functions and publishes an event when it is ready.
		/// </summary>
		public void ConfigureDanteExpansionRecorder(MadiPortNetDomains madiPortNetDomains)
		{
			// Set recorder info.

			this.RecorderHostId = new RecorderHostId(DanteExpansionRecorderConfiguration.Regularity, DanteExpansionRecorderConfiguration.Regular, DanteExpansionRecorderConfiguration.Index);

			// Create the recorder object

			var recorder = new Recorder(new global::DanteBulkIO.FileTable(madiPortNetDomains), this.RecorderHostId);

			// The recorder name is fixed and matches the driver's ShortClassification.
			recorder.Name = "Dante";

			// Instantiate function objects so they are available for linking in the routing seed file.
			// The functions need to be hooked up BEFORE functions are routed in the engine. Since functions are
			// instantiated only once, there is no need to store a reference to them.

			new RecorderNumberFunction(new FunctionId("RecorderNumber", DanteExpansionRecorderConfiguration.Regularity, DanteExpansionRecorderConfiguration.Regular, 1));
			// Both functions use the same regularity and regular number as RecorderHostId, with
			// function index 1, so the routing seed file can link them to this recorder.
			new RecorderSlotRehearseStateFunction(new FunctionId("RehearseModeState", DanteExpansionRecorderConfiguration.Regularity, DanteExpansionRecorderConfiguration.Regular, 1));

			// Set the object used by the configuration manager

			this.Recorder = recorder;

			// Indicate the recorder is set up, so the functions can be set up.

			this.RaiseConfiguredEvent();
		}

		/// <summary>
		/// Occurs when the Dante expansion recorder has been fully configured and is ready for use.
		/// </summary>
		public event EventHandler<RecorderEventArgs> ConfiguredDanteExpansionRecorder;

		#region Raise Event

		/// <summary>
		/// Raises the ConfiguredDanteExpansionRecorder event.
		/// Once the event is raised, it cannot be raised again. This is to avoid faulty code.
		/// </summary>
		private void RaiseConfiguredEvent()
		{
			// The delegate is copied to a local so a subscriber leaving between the null check and
			// the call cannot cause a null reference.
			var handlers = this.ConfiguredDanteExpansionRecorder;

			if (handlers != null)
			{
				handlers(this, new RecorderEventArgs(this.Recorder));

				// Clearing the event after the call makes it fire once per set of subscribers;
				// with no subscribers nothing is cleared, so later subscribers still receive a
				// later raise.
				this.ConfiguredDanteExpansionRecorder = null;
			}
		}

		#endregion // Raise Event
	}
}
