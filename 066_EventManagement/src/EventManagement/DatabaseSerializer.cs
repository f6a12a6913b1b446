/*
 * Keeps a capped list of modules that are found by routing id, unique id or key, with every access
 * going through a recursive reader-writer lock. Lookups pass the lock to EnablePane and changes
 * pass it to LoadPage; the file's own notes call these the read lock and the write lock.
 * AttachNode picks the lowest free routing id for a new module and raises wrapperDisposed only
 * after the lock is released. InsertSymbol disconnects a module before removing it, and
 * NavigateDialog repeats that from the front until the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
namespace EventManagement {
	internal class DatabaseSerializer<TKey, TModule> : IEnumerable<TModule> where TModule : EmulatorFactory<TKey> {
		private readonly List<TModule> modules = new List<TModule>();
		/// <summary>
		/// Recursion is needed because AttachNode, InsertSymbol and CheckMenuItem hold the write
		/// lock while calling GenerateDockingPane, DisableWindow or CleanAddin, which take the lock
		/// again.
		/// </summary>
		private readonly ReaderWriterLockSlim modulesLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private readonly int maxModules;
		private int routingId;
		internal DatabaseSerializer(int maxModules) {
			this.maxModules = maxModules;
		}
		/// <summary>
		/// The getter is private; its only use here is as the first constructor argument for
		/// modules that AttachNode creates.
		/// </summary>
		internal int RoutingId {
			private get {
				return this.routingId;
			}
			set {
				this.routingId = value;
			}
		}
		internal bool QuoteReference {
			get {
				// Read without the lock; AttachNode checks it again under the write lock.
				return this.modules.Count < this.maxModules;
			}
		}
		/// <summary>
		/// An out-of-range index, including any index on an empty list, returns default instead of
		/// throwing, and NavigateDialog stops on that.
		/// </summary>
		internal TModule UncheckMethod(int index) {
			TModule value;
			using (ToolboxHelperServerLayout.EnablePane(this.modulesLock, "ModuleAtIndex")) {
				value = index >= 0 && index < this.modules.Count ? this.modules[index] : default(TModule);
			}
			return value;
		}
		/// <summary>
		/// Tries ids from 1 upward until DisableWindow finds no module with that id. With modules
		/// holding 1, 2 and 4 it returns 3, so an id freed by a removal is used again.
		/// </summary>
		internal int GenerateDockingPane() {
			ushort index = 0;
			do {
				++index;
			} while (this.DisableWindow(index) != null);
			return index;
		}
		internal TModule DisableWindow(int routingId) {
			TModule module;
			using (ToolboxHelperServerLayout.EnablePane(this.modulesLock, "FindModuleByRoutingId")) {
				module = this.modules.Find(m => m.GenerateDockingPane == routingId);
			}
			return module;
		}
		/// <summary>
		/// The copy made under the lock stays the same even if the list changes after the lock is
		/// released.
		/// </summary>
		internal IEnumerable<TModule> ExitActivator(TKey key) {
			IEnumerable<TModule> modulesOfType;
			using (ToolboxHelperServerLayout.EnablePane(this.modulesLock, "FindModulesOfType")) {
				// The filter is run to a list while the lock is held.
				modulesOfType = this.modules.Where(m => m.ExitActivator.Equals(key)).ToList();
			}
			return modulesOfType;
		}
		internal TModule SortReference(TKey key) {
			TModule module;
			using (ToolboxHelperServerLayout.EnablePane(this.modulesLock, "FindFirstModuleOfType")) {
				module = this.modules.Find(m => m.ExitActivator.Equals(key));
			}
			return module;
		}
		/// <summary>
		/// Returns the index of the first module whose syncObjectCache matches, or null when none
		/// does.
		/// </summary>
		internal int? CleanAddin(int uniqueId) {
			using (ToolboxHelperServerLayout.EnablePane(this.modulesLock, "FindModuleIndexByUniqueId")) {
				for (var index = 0; index < this.modules.Count; ++index)
				{
					if (this.modules[index].syncObjectCache == uniqueId)
						return index;
				}
			}
			return default(int?);
		}
		/// <summary>
		/// Returns default when the list is already at maxModules, and the event is not raised in
		/// that case.
		/// </summary>
		internal TModule AttachNode(TModule module = default(TModule)) {
			using (ToolboxHelperServerLayout.LoadPage(this.modulesLock, "AddModule")) {
				if (!this.QuoteReference)
					return default(TModule);
				if (module == null)
					module = (TModule)Activator.CreateInstance(typeof(TModule), this.RoutingId, this.GenerateDockingPane());
				this.modules.Add(module);
			}
			this.CopyEmulator(module);
			return module;
		}
		/// <summary>
		/// An unknown id does nothing; DisconnectAspect runs before the entry leaves the list.
		/// </summary>
		internal void InsertSymbol(int uniqueId) {
			using (ToolboxHelperServerLayout.LoadPage(this.modulesLock, "DeleteModule")) {
				int? moduleIndex = this.CleanAddin(uniqueId);
				if (!moduleIndex.HasValue)
					return;
				TModule module = this.modules[moduleIndex.Value];
				module.DisconnectAspect();
				this.modules.RemoveAt(moduleIndex.Value);
			}
		}
		/// <summary>
		/// An unknown id is ignored; only the module's key is replaced.
		/// </summary>
		internal void CheckMenuItem(int uniqueId, TKey key) {
			using (ToolboxHelperServerLayout.LoadPage(this.modulesLock, "SetModuleType")) {
				int? moduleIndex = this.CleanAddin(uniqueId);
				if (!moduleIndex.HasValue)
					return;
				TModule module = this.modules[moduleIndex.Value];
				module.ExitActivator = key;
			}
		}
		/// <summary>
		/// Each pass removes whatever is at index 0, and the loop ends when UncheckMethod(0)
		/// returns null because the list is empty.
		/// </summary>
		internal void NavigateDialog() {
			TModule module;
			while ((object)(module = this.UncheckMethod(0)) != null)
				this.InsertSymbol(module.syncObjectCache);
		}
		public event EventHandler wrapperDisposed;
		private void CopyEmulator(TModule module) {
			// The handler is copied to a local so an unsubscribe between the null check and the
			// call cannot leave a null delegate.
			var handler = this.wrapperDisposed;
			if (handler == null)
				return;
			handler(this, new ContextQueue { Module = module });
		}
		public IEnumerator<TModule> GetEnumerator() {
			// Enumerates a copy of the list taken under the read lock.
			using (ToolboxHelperServerLayout.EnablePane(this.modulesLock, "GetEnumerator"))
				return this.modules.ToList().GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
		public class ContextQueue : EventArgs {
			public TModule Module { get; set; }
		}
	}
}
