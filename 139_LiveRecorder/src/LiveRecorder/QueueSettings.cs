/*
 * Device driver that builds a bulk audio IO host and keeps one ReferenceOptions linking it to a
 * pane site holding the recorder number and rehearse-mode flag. BuildAndRegisterIO creates the sub
 * host and group provider and attaches the pane site. Settings then flow in through AllocateStub
 * and out through Settings, while pane edits return through ResolveIcon.
 */
namespace LiveRecorder
{
	using PRIRORA.BulkIO;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.IODevice;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using RehearseMode;

	[DeviceClassification("Live Recorder", false)]
	public class QueueSettings : BulkIODeviceDriver
	{
		internal QueueSettings(PaneTable childHandler)
			: base(childHandler)
		{
			this.nameCollection = new ReferenceOptions(this.ResolveIcon);
			this.DisposeOptions();
		}

		#region PROPERTIES

		/// <summary>
		/// Static, so every instance shares one trace source.
		/// </summary>
		internal static readonly PRIRORA.Severity.SeverityTraceSource reasonLength = new PRIRORA.Severity.SeverityTraceSource("LiveRecorder", true);

		public override PRIRORA.Severity.SeverityTraceSource Trace
		{
			get { return reasonLength; }
		}

		public override DeviceSettings Settings
		{
			get
			{
				// Falls back to a plain DeviceSettings when no pane site exists, so the property
				// never returns null.
				var result = this.nameCollection.ViewAssistant() ?? new DeviceSettings();
				this.OpenDatabase(result);
				return result;
			}
		}

		public override CommunicationsProtocol CommunicationsProtocol
		{
			get { return MadiCommunicationsProtocol.Instance; }
		}
		#endregion

		protected override string BulkIOName
		{
			get { return "Audio"; }
		}

		#region OVERRIDES

		protected override GroupProvider BulkDeviceIO
		{
			get { return this.dataHeader; }
		}

		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			this.BulkIOSubHost = new SubHost(netHost, 1, this.BulkIOName)
			{
				Layers = Layers.VideoCableConnectorAndBelow
			};

			var connectorPair = FreeView.FindDockingPane.RebuildStore<ConnectorPair>();
			var num = connectorPair.ConnectedIOCount;

			// The connected IO count is passed as both count arguments.
			this.dataHeader = new GroupProvider(this.BulkIOSubHost, num, num, Signals.SpotHost | Signals.SourceHost, 1);
			SearchDirectory(this.dataHeader);

			// Only the first call attaches a pane site; ReferenceOptions ignores it while one
			// already exists.
			this.nameCollection.ExtractGroup(new ActionSettings(this.BulkIOSubHost, this.dataHeader));
			this.nameCollection.LoadComponent(EnableFunction);
		}

		protected override void HandleEnvironmentChanged()
		{
			base.HandleEnvironmentChanged();

			var publishPlugin = this.PublishPlugin;
			// Without a publish plugin the pane site is torn down, and the next BuildAndRegisterIO
			// can create a new one.
			if (publishPlugin == null)
			{
				this.nameCollection.ExitOutline();
			}
		}

		public override bool AllocateStub(int childHandler, object sessionPosition)
		{
			if (!base.AllocateStub(childHandler, sessionPosition))
			{
				return false;
			}

			// Settings of any other type are ignored, yet the call still reports success.
			var liveRecorderSettings = sessionPosition as LiveRecorderSettings;
			if (liveRecorderSettings != null)
			{
				this.nameCollection.RebuildResource(liveRecorderSettings);
			}

			return true;
		}

		#endregion

		private void ResolveIcon(LiveRecorderSettings childHandler)
		{
			// Called by ReferenceOptions when a pane value changes; the settings carry only the
			// changed field.
			if (childHandler != null)
			{
				this.DisconnectCondition(new FormEditor { Settings = childHandler });
			}
		}

		protected override void SavePage()
		{
			base.SavePage();
			this.nameCollection.LoadComponent(EnableFunction);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.nameCollection.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		GroupProvider dataHeader;
		readonly ReferenceOptions nameCollection;
	}

}
