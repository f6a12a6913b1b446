namespace AudioEngine
{
	using PRIRORA.AudioEngineLib;


	/// <summary>
	/// Adapter class applying incoming selection messages to the processes of a store
	/// </summary>
	/// <typeparam name="TProcess">Any Process Block that implements PaneStream</typeparam>
	internal class BitmapContext<TProcess>
		where TProcess : ProcessBlock, PaneStream
	{
		private readonly DspConnections connections;
		private readonly ProcessStore<TProcess> processStore;

		/// <summary>
		/// Registers the selection handler for messageId on construction, so the adapter starts
		/// receiving messages as soon as it exists.
		/// </summary>
		public BitmapContext(ProcessStore<TProcess> processStore, int messageId, DspConnections connections)
		{
			this.processStore = processStore;
			this.connections = connections;
			this.connections.ViewPage(messageId, new Connection.FormCollection(this.OnSelectionMessage));
		}

		private void OnSelectionMessage(OutlineProvider message)
		{
			//if this connection is the current active connection
			if (this.connections.MessageSourceIsActiveConnection(message.ViewPage))
			{
				// The message holds a count followed by that many pairs of process index and
				// selected flag, read in that order.
				var numVals = message.AttachDisk();
				for (var i = 0; i < numVals; ++i)
				{
					var processIdx = (int)message.AttachDisk();
					var selected = message.RebuildQueue();

					// Indexes at or beyond the store's range are skipped; the pair has still been
					// read, so the rest of the message stays aligned.
					if (processIdx < this.processStore.AttachDialog())
					{
						TProcess process = this.processStore.DeleteStore(processIdx);
						// A null process at a valid index is skipped without error.
						if (process != null)
						{
							process.SelectSelection = selected;
						}
					}
				}
			}
		}
	}
}
