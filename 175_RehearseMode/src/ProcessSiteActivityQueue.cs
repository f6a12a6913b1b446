/*
 * Process-wide registry of attached recorders, kept in a static list that is guarded by locking on
 * the list itself. Instances add and remove recorders and then raise the static attach or detach
 * event outside the lock. The static properties return snapshot copies: one holds every recorder,
 * and the other holds only recorders with a nonzero channel block, sorted by that block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode {

	internal class ProcessSiteActivityQueue {

		public ProcessSiteActivityQueue() {
		}

		/// <summary>
		/// Because the list is static, every instance shares one list, just as the two events are
		/// shared.
		/// </summary>
		private static readonly List<Recorder> attachedInstances = new List<Recorder>();

		public static Recorder[] FreeCondition {
			get {
				lock (attachedInstances) {
					return attachedInstances.ToArray();
				}
			}
		}

		public static Recorder[] ConnectEmulator {
			get {
				lock (attachedInstances) {
					// Recorders on block 0 are left out and the rest sort ascending; for example,
					// blocks 3, 0 and 1 give the recorders on 1 and then 3.
					return attachedInstances.Where(recorder => recorder.ChannelBlockId != 0).OrderBy(recorder => recorder.ChannelBlockId).ToArray();
				}
			}
		}

		public void JoinCommand(Recorder recorder) {
			PriroraAssert.Assert(recorder != null, "recorder is null.");
			lock (attachedInstances) {
				PriroraAssert.Assert(!attachedInstances.Contains(recorder), "s_attachedInstances contains a recorder.");
				attachedInstances.Add(recorder);
			}
			// The event is raised after the lock is released, so handlers run without holding it
			// and already see the recorder in the list.
			OnAttached(recorder);
		}

		public void ChangeVector(Recorder recorder) {
			PriroraAssert.Assert(recorder != null, "recorder is null.");
			lock (attachedInstances) {
				PriroraAssert.Assert(attachedInstances.Contains(recorder), "s_attachedInstances does not contain a recorder.");
				attachedInstances.Remove(recorder);
			}
			OnDetached(recorder);
		}

		public static event EventHandler<RecorderEventArgs> currentKeywords;

		private void OnAttached(Recorder recorder) {
			// Copying the delegate first means a handler removed on another thread between the
			// check and the call cannot cause a null invocation.
			var eh = currentKeywords;
			if (eh != null)
				eh(this, new RecorderEventArgs(recorder));
		}

		public static event EventHandler<RecorderEventArgs> firstUserData;

		private void OnDetached(Recorder recorder) {
			var eh = firstUserData;
			if (eh != null)
				eh(this, new RecorderEventArgs(recorder));
		}
	}

}
