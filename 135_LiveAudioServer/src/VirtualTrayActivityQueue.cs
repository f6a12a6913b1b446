using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>Requests connection monitoring via Dante TX buffering while a snapshot is being recalled.</summary>
	[Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
	internal sealed class SnapshotRecallTxBufferingRequester : IRequestsGlobalRenraTroTxBuffering
	{
		/// <summary>Initializes a new instance of the <see cref="SnapshotRecallTxBufferingRequester"/> class.</summary>
		private SnapshotRecallTxBufferingRequester()
		{
			// The current recall state is not read here, so RequestedState stays false until the
			// first change notification arrives. The static event keeps this instance alive for
			// the life of the process.
			SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += this.OnSnapshotIsBeingRecalledChanged;
		}

		/// <summary>Gets or sets whether requested state of connection monitoring.</summary>
		public bool RequestedState
		{
			get
			{
				return this._requestedState;
			}
			private set
			{
				// Repeated notifications with the same value raise nothing, so subscribers only
				// see real transitions.
				if (this._requestedState == value)
					return;
				this._requestedState = value;
				this.OnRequestedStateChanged();
			}
		}
		private bool _requestedState;

		/// <summary>Occurs when requested state of connection monitoring has changed.</summary>
		public event EventHandler RequestedStateChanged;
		private void OnRequestedStateChanged()
		{
			var eventHandler = this.RequestedStateChanged;
			eventHandler?.Invoke(this, EventArgs.Empty);
		}

		private void OnSnapshotIsBeingRecalledChanged(object sender, EventArgs e)
		{
			this.RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
		}
	}

	/// <summary>Configures Dante driver environment-specific behaviours.</summary>
	[Export(typeof(ISpecifiesEnvironmentConfiguration))]
	internal sealed class DanteEnvironmentConfiguration : ISpecifiesEnvironmentConfiguration
	{
		/// <summary>Initializes a new instance of the <see cref="DanteEnvironmentConfiguration"/> class.</summary>
		public DanteEnvironmentConfiguration()
		{ }

		/// <inheritdoc />
		public bool MeteringIsEnabled
		{
			// These three options are fixed for this server and never change at run time.
			get { return false; }
		}

		/// <inheritdoc />
		public bool HeavyweightController
		{
			get { return true; }
		}

		/// <inheritdoc />
		public bool BrowseForSdps
		{
			get { return false; }
		}
	}

	/// <summary>Reports assignment conflicts on the status bar.</summary>
	[Export(typeof(IHandlesAssignmentConflicts))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AssignmentConflictReporter : IHandlesAssignmentConflicts
	{
		public AssignmentConflictReporter()
		{
			// empty default ctor.
		}

		void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(PRIRORA.RoutingEngine.AddressedRoutesSpecifier addressedConnectionsToRemove, PRIRORA.RoutingEngine.Result result, DanteDeviceDriver source)
		{
			// The source must not be null, because its Name is read to build the message.
			PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs($"Failed to transfer route to {addressedConnectionsToRemove} {source.Name}: {result.ToDescription()}."));
		}

		void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(PRIRORA.NetworkTypes.IODevice.DeviceSettings successfullyTransferredSettings, DanteDeviceDriver destination)
		{
			// Only the destination's name is reported, not which settings did transfer.
			PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs($"Failed to transfer all settings to {destination.Name}."));
		}
	}
}
