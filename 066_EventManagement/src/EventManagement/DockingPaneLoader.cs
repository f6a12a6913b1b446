/*
 * Abstract base for a configurable part that holds two ids and a status value guarded by a
 * recursive reader-writer lock. Storing a changed status raises firstName with the new status,
 * which subclasses can extend through QuoteAddin. The nested BookmarkConverter is the protobuf
 * base for saved configuration, and each subtype is registered by tag.
 */
using System;
using System.Threading;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
namespace EventManagement {
	public abstract class DockingPaneLoader {
		public abstract void DeployAspect();

		public abstract void DisposeWindow();

		public abstract void FormatDialog(BookmarkConverter bookmarkConverter, Window window);

		public abstract void DisconnectEditor(EventModuleSettingsValueEventArgs moduleSettings);

		public abstract BookmarkConverter GenerateOutline();

		public abstract EventModuleSettingsValueEventArgs ClearMenu();

		/// <summary>
		/// The ProtoInclude tags identify the subtype in serialized data, so changing a tag stops
		/// data saved with the old tag from loading as that subtype.
		/// </summary>
		[ProtoContract]
		[ProtoInclude(100, typeof(PluginLayout.ImageInfo))]
		[ProtoInclude(101, typeof(ToolboxFactory.FunctionTable))]
		public abstract class BookmarkConverter : ProjectMemento {
			[ProtoMember(1)]
			private readonly int inputSlot;

			[ProtoMember(2)]
			private readonly int outputSlot;

			protected BookmarkConverter() {
			}

			protected BookmarkConverter(int inputSlot, int outputSlot) {
				this.inputSlot = inputSlot;
				this.outputSlot = outputSlot;
			}
		}

		protected readonly int nextPropStore;

		protected readonly int syncObjectCache;

		protected DockingPaneLoader(int nextPropStore, int syncObjectCache) {
			this.nextPropStore = nextPropStore;
			this.syncObjectCache = syncObjectCache;
		}

		private readonly ReaderWriterLockSlim statusLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public EventArgs RebuildNetwork {
			get {
				EventArgs result;
				using (ToolboxHelperServerLayout.EnablePane(this.statusLock, "CurrentStatus"))
					result = this.currentStatus;
				return result;
			}

			set {
				// This check runs before the lock is taken. Assigning a value equal to the current
				// one stores nothing and raises no event.
				if (this.currentStatus == null || this.currentStatus.Equals(value))
					return;

				using (ToolboxHelperServerLayout.LoadPage(this.statusLock, "CurrentStatus")) {
					this.currentStatus = value;
					// QuoteAddin runs while the write lock is held and reads RebuildNetwork, which
					// takes the read lock; recursion support makes this work.
					this.QuoteAddin();
				}
			}
		}

		private EventArgs currentStatus = EventArgs.Empty;

		public event EventHandler firstName;

		protected virtual void QuoteAddin() {
			EventHandler handler = this.firstName;
			handler?.Invoke(this, this.RebuildNetwork);
		}

		public virtual FormSetServerLayout ProcessTextFile() {
			return null;
		}

		public virtual void RemoveResource(bool hide) {
			// Maps the flag to BoolValueEventArgs.True or False, so repeating the same flag raises
			// no event if those values compare equal.
			this.RebuildNetwork = hide ? BoolValueEventArgs.True : BoolValueEventArgs.False;
		}

		public virtual void SaveMenu(int inputSlot, int outputSlot) {
		}
	}
}
