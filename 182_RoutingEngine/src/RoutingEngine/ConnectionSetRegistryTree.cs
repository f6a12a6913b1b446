/*
 * A thread-safe table that maps each ControlTokenRegistryTree key to one value. Entries are added
 * one at a time or in bulk, read singly or filtered by terminal, and removed when the NetManager's
 * host registry raises HostIDDeallocated. Every method locks the same dictionary, so removals
 * started by that event cannot interleave with inserts or reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Hosts;

namespace PRIRORA.RoutingEngine {
	public class ConnectionSetRegistryTree<TValue> {
		readonly Dictionary<ControlTokenRegistryTree, TValue> assignments = new Dictionary<ControlTokenRegistryTree, TValue>();

		public ConnectionSetRegistryTree(NetManager netManager) {
			// Subscribing here drops the entries for a host as soon as its ID is deallocated, so
			// callers do not have to clean them up.
			netManager.Hosts.HostIDDeallocated += OnHostIdDeallocated;
		}

		public void InsertPane(ControlTokenRegistryTree terminalSlot, TValue assignment) {
			lock(this.assignments) {
				// A duplicate key throws instead of being overwritten, which the indexer on the
				// next line would otherwise do silently.
				if(this.assignments.ContainsKey(terminalSlot))
					throw new ArgumentException("An assignment has already been registered against the provided terminal slot", "terminalSlot");
				this.assignments[terminalSlot] = assignment;
			}
		}

		public void LoadControl(Dictionary<ControlTokenRegistryTree, TValue> entries) {
			lock(this.assignments)
				MemoryDictionaryStubLoader.ConnectWindow(this.assignments, entries);
		}

		public TValue QuoteOptions(ControlTokenRegistryTree terminalSlot) {
			lock(this.assignments) {
				TValue assignment;
				// A missing key returns default(TValue), which is null for reference types.
				// Callers therefore cannot tell an absent key from a stored default value.
				return this.assignments.TryGetValue(terminalSlot, out assignment) ? assignment : default(TValue);
			}
		}

		/// <summary>
		/// Returns a new dictionary built under the lock, so the caller can enumerate the result
		/// after the lock is released.
		/// </summary>
		public Dictionary<ControlTokenRegistryTree, TValue> NavigateSolution(Terminal terminal) {
			lock(this.assignments)
				return this.assignments.Where(entry => entry.Key.ExtractFileAndTestStream.Equals(terminal)).ToDictionary(GetKey, GetValue);
		}

		void RemoveHost(HostID hostId) {
			lock(this.assignments) {
				// ToArray copies the matching keys before any removal, because removing from a
				// Dictionary while enumerating its Keys throws InvalidOperationException.
				foreach(var slot in this.assignments.Keys.Where(key => key.ExtractFileAndTestStream.HostID == hostId).ToArray())
					this.assignments.Remove(slot);
			}
		}

		void OnHostIdDeallocated(object sender, HostIdAllocationEventArgs e) {
			RemoveHost(e.HostId);
		}

		static ControlTokenRegistryTree GetKey(KeyValuePair<ControlTokenRegistryTree, TValue> entry) {
			return entry.Key;
		}

		static TValue GetValue(KeyValuePair<ControlTokenRegistryTree, TValue> entry) {
			return entry.Value;
		}
	}
}
