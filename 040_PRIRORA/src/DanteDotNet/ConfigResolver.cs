/*
 * Keeps a cache of flow objects keyed by index and rebuilds it from supplied count and handle
 * getters, reusing a cached flow when its index still holds the same handle. The factory builds
 * flows for new or changed handles, and RemoveDrive reports whether the cache changed.
 * ShowTreeNode empties the cache, so the next rebuild creates every flow again.
 */
using SolteRen.Routing;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet
{
	internal class ConfigResolver<T0> where T0 : Flow {
		public delegate ushort ViewHelper();
		public delegate IntPtr MemoryToken(UInt16 index);
		public delegate T0 AssistantInfo(IntPtr flowHandle);

		private readonly ViewHelper flowCountGetter;
		private readonly MemoryToken flowHandleGetter;
		private readonly AssistantInfo factory;
		private readonly object flowsLock;
		private Dictionary<UInt32, T0> flows;

		public ConfigResolver(ViewHelper countGetter, MemoryToken handleGetter, AssistantInfo flowFactory) {
			this.flowCountGetter = countGetter;
			this.flowHandleGetter = handleGetter;
			this.factory = flowFactory;
			this.flowsLock = new object();
			this.flows = new Dictionary<UInt32, T0>();
		}

		public void ShowTreeNode() {
			lock (this.flowsLock) {
				this.flows.Clear();
			}
		}
		/// <summary>
		/// A zero handle is skipped but marks the cache as modified. Example: cache {0: h1, 1: h2},
		/// count now 1, and h1 unchanged with no property change. modified stays false, but one new
		/// entry against two cached ones returns true and drops index 1.
		/// </summary>
		public Boolean RemoveDrive() {
			lock (this.flowsLock) {
				// Nothing to do with nothing.
				var count = this.flowCountGetter();
				if (count == 0) {
					Boolean hadFlows = this.flows.Count > 0;
					this.flows.Clear();
					return hadFlows;
				}

				// Built separately and swapped in only on change, so a refresh with no change
				// leaves the old dictionary in place.
				Dictionary<UInt32, T0> newFlows = new Dictionary<UInt32, T0>();
				Boolean modified = false;

				for (UInt16 i = 0; i < count; ++i) {
					IntPtr flowHandle = this.flowHandleGetter(i);

					if (flowHandle.ToInt64() == 0)
					{
						modified = true;
						continue;
					}
					
					// Refresh properties if get existing one with same handle, otherwise its new.
					T0 flow;
					if (this.flows.ContainsKey(i)) {
						flow = this.flows[i];
						// Same index with a different handle builds a new flow and sets modified,
						// as do a property refresh and a new index.
						if (flow.GetId() == flowHandle) {
							modified |= flow.RefreshProperties();
						}
						else {
							modified = true;
							flow = this.factory(flowHandle);
						}
					}
					else {
						modified = true;
						flow = this.factory(flowHandle);
					}

					newFlows.Add(i, flow);
				}

				if (!modified && newFlows.Count == this.flows.Count) {
					return false;
				}

				this.flows.Clear();
				this.flows = newFlows;
				return true;
			}
		}
	}
}
