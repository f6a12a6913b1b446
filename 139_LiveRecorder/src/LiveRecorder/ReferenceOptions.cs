/*
 * Owns at most one EmulatorFactoryPaneSite, created by ExtractGroup and removed by ExitOutline,
 * with every access to it guarded by one lock object. The recorder number and rehearse-mode flag
 * are read through ViewAssistant and written through RebuildResource. Change events from the site
 * become partial LiveRecorderSettings forwarded to the owner's callback, and the last string given
 * to LoadComponent is kept so a later site starts with it.
 */
namespace LiveRecorder
{
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.IODevice;
	using RehearseMode;

	delegate void MethodInfo(LiveRecorderSettings settings);

	class ReferenceOptions : PluginOptions
	{
		public ReferenceOptions(MethodInfo childHandler)
		{
			this.window = childHandler;
		}
		readonly object captionCollection = new object();

		public void ExtractGroup(ComponentSetPaneSite childHandler)
		{
			lock (this.captionCollection)
			{
				if (this.categoryHandle != null)
				{
					return;
				}

				this.categoryHandle = new EmulatorFactoryPaneSite(childHandler) { UnregisterProcess = this.nextOutput };

				this.categoryHandle.nameHandle += this.TestDirectory;
				this.categoryHandle.firstVersion += this.EnableNetwork;
			}
		}

		public void ExitOutline()
		{
			lock (this.captionCollection)
			{
				if (this.categoryHandle == null)
				{
					return;
				}

				this.categoryHandle.Dispose();
				this.categoryHandle = null;
			}
		}

		public void LoadComponent(string childHandler)
		{
			// Stored before taking the lock so that ExtractGroup can seed a site created later
			// with the latest value.
			this.nextOutput = childHandler;

			lock (this.captionCollection)
			{
				if (this.categoryHandle != null)
				{
					this.categoryHandle.UnregisterProcess = this.nextOutput;
				}
			}
		}

		public LiveRecorderSettings ViewAssistant()
		{
			lock (this.captionCollection)
			{
				// Returns null when no site exists, which QueueSettings.Settings replaces with a
				// default.
				return this.categoryHandle == null ? null : new LiveRecorderSettings
					{
						RecorderNumber = this.categoryHandle.DisableNode,
						RehearseModeEngaged = this.categoryHandle.ChangeMethod,
					};
			}
		}

		public void RebuildResource(LiveRecorderSettings childHandler)
		{
			lock (this.captionCollection)
			{
				if (this.categoryHandle == null)
				{
					return;
				}

				// Only fields with a value are applied, so settings carrying just a recorder
				// number leave the rehearse flag untouched.
				if (childHandler.RecorderNumber != null)
				{
					this.categoryHandle.DisableNode = childHandler.RecorderNumber.Value;
				}

				if (childHandler.RehearseModeEngaged != null)
				{
					this.categoryHandle.ChangeMethod = childHandler.RehearseModeEngaged.Value;
				}
			}
		}

		#region METHODS

		void IncreaseView(LiveRecorderSettings childHandler)
		{
			// Copied to a local first so that Dispose clearing the field between the check and the
			// call cannot cause a null invocation.
			var acceptProtocol = this.window;
			if (acceptProtocol != null)
			{
				acceptProtocol(childHandler);
			}
		}

		void TestDirectory(object childHandler, IntValueEventArgs sessionPosition)
		{
			var publication = childHandler as EmulatorFactoryPaneSite;
			var liveRecorderSettings = new LiveRecorderSettings { RecorderNumber = publication.DisableNode };

			this.IncreaseView(liveRecorderSettings);
		}

		void EnableNetwork(object childHandler, BoolValueEventArgs sessionPosition)
		{
			var publication = childHandler as EmulatorFactoryPaneSite;
			var liveRecorderSettings = new LiveRecorderSettings { RehearseModeEngaged = publication.ChangeMethod };

			this.IncreaseView(liveRecorderSettings);
		}
		#endregion

		string nextOutput = string.Empty;
		EmulatorFactoryPaneSite categoryHandle;
		MethodInfo window;

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.ExitOutline();
					this.window = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}

		}

	}
}
