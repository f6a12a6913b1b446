/*
 * Extends DockingPaneLoader so that each status change, after the base event is raised, also calls
 * IncreaseWindow when TestClient allows it; TestClient returns true unless overridden. The nested
 * FunctionTable is a protobuf base with five subtypes registered under tags 100 to 104.
 */
using ProtoBuf;

using PRIRORA.RoutingEngine;

using PRIRORA.EventManagement;

using PRIRORA.NetworkTypes.Events;

using PRIRORA.UtilsLib;
namespace EventManagement {
	public abstract class ToolboxFactory : DockingPaneLoader {
		[ProtoContract]
		[ProtoInclude(100, typeof(ActionStream.ControlCollection))]
		[ProtoInclude(101, typeof(EmulatorSettings.IconToken))]
		[ProtoInclude(102, typeof(PaneHelper.FileLoader))]
		[ProtoInclude(103, typeof(VectorCollection.AssemblyManager))]
		[ProtoInclude(104, typeof(EditorSite.ToolboxStack))]
		public abstract class FunctionTable : BookmarkConverter {
			protected FunctionTable() {
			}

			protected FunctionTable(int inputSlot, int outputSlot)
					: base(inputSlot, outputSlot) {
			}
		}

		protected ToolboxFactory(int inputSlot, int outputSlot) : base(inputSlot, outputSlot) {
		}

		protected abstract void IncreaseWindow();

		protected virtual bool TestClient() {
			return true;
		}

		/// <summary>
		/// Sealed so subclasses cannot skip the base event; they control the extra step through
		/// TestClient and IncreaseWindow.
		/// </summary>
		protected sealed override void QuoteAddin() {
			base.QuoteAddin();
			if (this.TestClient())
				this.IncreaseWindow();
		}
	}
}
