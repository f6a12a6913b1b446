/*
 * Gathers tile display updates from any thread and draws them on a single background thread. The
 * two enqueue methods store the newest prepare or value update for a converter in a dictionary
 * under syncRoot, and add the converter to the queue only when it has no entry yet. Each converter
 * therefore waits in the queue at most once. ProcessUpdates wakes on the event, takes converters
 * in turn with whatever updates they hold, and calls PublishClient before SplitAddin.
 */
using System.Threading;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;


namespace USBTiles {
	///////////////////////////////////////////////////////////////////////////
	///<summary>Queues tile value bitmap and legend display updates and draws them on a background thread.
	///</summary>
	///////////////////////////////////////////////////////////////////////////
	public class MenuItemTableStubLoader : Singleton<MenuItemTableStubLoader> {
		#region Static, private fields
		private const ThreadPriority IdlePriority = ThreadPriority.BelowNormal;
		/// <summary>
		/// Auto-reset, so several Set calls made before the worker waits give only one wake-up; the
		/// inner loop drains the whole queue, so no update is lost.
		/// </summary>
		private readonly AutoResetEvent workSignal = new AutoResetEvent(false);
		/// <summary>
		/// Converters waiting for work; a converter is in this queue exactly when it has an entry
		/// in pendingPrepares or pendingValues.
		/// </summary>
		private readonly Queue<ConnectionConverterStubLoader> pendingConverters = new Queue<ConnectionConverterStubLoader>();
		private readonly Dictionary<ConnectionConverterStubLoader, PrepareUpdate> pendingPrepares = new Dictionary<ConnectionConverterStubLoader, PrepareUpdate>();
		private readonly Dictionary<ConnectionConverterStubLoader, ValueUpdate> pendingValues = new Dictionary<ConnectionConverterStubLoader, ValueUpdate>();
		private readonly object syncRoot = new object();
		#endregion

		public MenuItemTableStubLoader() {
			Thread updateThread = new Thread(this.ProcessUpdates) { IsBackground = true, Name = "Tile Bitmap Value and Legend Display Update Thread", Priority = ThreadPriority.BelowNormal };
			updateThread.QuoteOptions();
			updateThread.Start();
		}

		/// <summary>
		/// A new prepare removes any pending value update for the same converter and replaces an
		/// older pending prepare. If either entry existed, the converter is already queued and is
		/// not added again.
		/// </summary>
		public void ExtractStreamAndTestStream(ConnectionConverterStubLoader urlList, PrepareEventArgs cancelInitialized) {
			bool alreadyQueued;
			lock (this.syncRoot) {
				alreadyQueued = false;
				if (this.pendingValues.ContainsKey(urlList)) {
					this.pendingValues.Remove(urlList);
					alreadyQueued = true;
				}
				if (!alreadyQueued) {
					alreadyQueued = this.pendingPrepares.ContainsKey(urlList);
				}

				this.pendingPrepares[urlList] = new PrepareUpdate() {
					PrepareData = cancelInitialized,
				};
				if (!alreadyQueued) {
					this.pendingConverters.Enqueue(urlList);
				}
			}
			this.workSignal.Set();
		}

		/// <summary>
		/// Keeps any pending prepare for the converter and replaces only an older value update; a
		/// converter that already holds either entry is not queued again.
		/// </summary>
		public void BuildBitmapAndTestStream(ConnectionConverterStubLoader urlList, ValueDisplayStringGenerator cancelInitialized, RealValueEventArgs parentVersion, RealPrepareEventArgs childUrl, bool userDataID) {
			bool alreadyQueued;
			lock (this.syncRoot) {
				alreadyQueued = this.pendingPrepares.ContainsKey(urlList) || this.pendingValues.ContainsKey(urlList);
				this.pendingValues[urlList] = new ValueUpdate() {
					ValueDisplayStringGenerator = cancelInitialized,
					ValueArgs = parentVersion,
					LastPrepareArgs = childUrl,
					RecentlyMoved = userDataID,
				};
				if (!alreadyQueued) {
					this.pendingConverters.Enqueue(urlList);
				}
			}
			this.workSignal.Set();
		}

		private void ProcessUpdates() {
			StoreEventArgsStubLoader.QuoteOptions();
			// The thread loops for as long as the process runs and stops only because it is a
			// background thread.
			while (true) {
				this.workSignal.WaitOne();

				bool hasMoreCards;
				do {
					ConnectionConverterStubLoader meterUpdater = null;
					PrepareUpdate meterPostMessageUserData = null;
					ValueUpdate meterPostBitmapUserData = null;
					// Both entries are taken out under the lock together with the dequeue, so an
					// update arriving during drawing queues the converter anew.
					lock (this.syncRoot) {
						hasMoreCards = this.pendingConverters.Count > 0;
						if (hasMoreCards) {
							meterUpdater = this.pendingConverters.Dequeue();
							if (this.pendingPrepares.ContainsKey(meterUpdater)) {
								meterPostMessageUserData = this.pendingPrepares[meterUpdater];
								this.pendingPrepares.Remove(meterUpdater);
							}
							if (this.pendingValues.ContainsKey(meterUpdater)) {
								meterPostBitmapUserData = this.pendingValues[meterUpdater];
								this.pendingValues.Remove(meterUpdater);
							}
						}
					}

					if (meterUpdater != null) {
						// Priority is raised only while a converter draws and lowered again while
						// the thread waits.
						Thread.CurrentThread.Priority = ThreadPriority.Normal;

						// A connection update is applied before a value update, so the value is
						// drawn against the newest connection.
						if (meterPostMessageUserData != null) {
							meterUpdater.PublishClient(meterPostMessageUserData.PrepareData);
						}
						if (meterPostBitmapUserData != null) {
							meterUpdater.SplitAddin(meterPostBitmapUserData.ValueDisplayStringGenerator, meterPostBitmapUserData.ValueArgs, meterPostBitmapUserData.LastPrepareArgs, meterPostBitmapUserData.RecentlyMoved);
						}

						Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
					}
				} while (hasMoreCards);
			}
		}

		

		///////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Pending connection update for a tile.
		/// </summary>
		///////////////////////////////////////////////////////////////////////////
		private class PrepareUpdate {
			#region properties
			public PrepareEventArgs PrepareData { get; set; }
			#endregion properties
		}

		/// <summary>
		/// Pending value update for a tile.
		/// </summary>
		private class ValueUpdate {
			#region properties
			public ValueDisplayStringGenerator ValueDisplayStringGenerator { get; set; }
			public RealValueEventArgs ValueArgs { get; set; }
			public RealPrepareEventArgs LastPrepareArgs { get; set; }
			public bool RecentlyMoved { get; set; }
			#endregion properties
		}
	}
}
