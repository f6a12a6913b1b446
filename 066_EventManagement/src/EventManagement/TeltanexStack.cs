/*
 * An event source module whose source type decides which concrete handler SortReference holds. The
 * nested Teltanex is the protobuf snapshot of the two ids, the type and the handler's
 * configuration; it can be saved with InsertSymbol and restored with the snapshot constructor.
 * Status events from the current handler are raised again as timerInstance with this module as
 * sender. CheckMenuItem, AttachNode and CopyEmulator do nothing, or report no settings, while no
 * handler is set.
 */
using System;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using EventModuleSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs;
using EventSourceCmdValueEventArgs = PRIRORA.NetworkTypes.Events.EventSourceCmdValueEventArgs;
using EventSourceCueActionValueEventArgs = PRIRORA.NetworkTypes.Events.EventSourceCueActionValueEventArgs;
using EventSourceValueEventArgs = PRIRORA.NetworkTypes.Events.EventSourceValueEventArgs;
namespace EventManagement {
	public class TeltanexStack : EmulatorFactory<EventSourceType> {
		[ProtoContract]
		public class Teltanex : ProjectMemento {
			[ProtoMember(1)]
			private readonly int inputSlot;

			[ProtoMember(2)]
			private readonly int outputSlot;

			[ProtoMember(3)]
			private readonly EventSourceType eventSourceType;

			[ProtoMember(4)]
			private readonly PluginLayout.ImageInfo configuration;

			public Teltanex() {
			}

			public Teltanex(int inputSlot, int outputSlot, EventSourceType eventSourceType, PluginLayout configure) {
				this.inputSlot = inputSlot;
				this.outputSlot = outputSlot;
				this.eventSourceType = eventSourceType;
				// The configuration is null when configure is null or when its outline is not a
				// PluginLayout.ImageInfo.
				this.configuration = configure?.GenerateOutline() as PluginLayout.ImageInfo;
			}

			public int NavigateStream => this.inputSlot;

			public int DisposeMethod => this.outputSlot;

			public EventSourceType QuoteDialog => this.eventSourceType;

			public PluginLayout.ImageInfo InsertOutline => this.configuration;
		}

		public TeltanexStack(int inputSlot, int outputSlot) : base(inputSlot, outputSlot) {
		}

		/// <summary>
		/// The second id comes from the snapshot's output slot, not its input slot. FormatDialog is
		/// skipped when no handler is set after the type is assigned.
		/// </summary>
		public TeltanexStack(int inputSlot, Teltanex teltanex, Window window) : base(inputSlot, teltanex.DisposeMethod) {
			this.ExitActivator = teltanex.QuoteDialog;
			this.SortReference?.FormatDialog(teltanex.InsertOutline, window);
		}

		public event EventHandler timerInstance;

		protected virtual void UncheckMethod(object sender, EventArgs a) {
			var handler = this.timerInstance;
			handler?.Invoke(this, a);
		}

		/// <summary>
		/// The old handler is unsubscribed first so it no longer forwards status to this module.
		/// Each known type builds its handler from DisableWindow and GenerateDockingPane, and an
		/// unlisted type leaves SortReference null.
		/// </summary>
		protected override void QuoteReference() {
			if (this.SortReference != null)
				this.SortReference.firstName -= this.UncheckMethod;
			switch (this.ExitActivator) {
				case EventSourceType.UDP:
					this.SortReference = new ConfigToken(this.DisableWindow, this.GenerateDockingPane);
					break;
				case EventSourceType.TCP:
					this.SortReference = new ProjectSite(this.DisableWindow, this.GenerateDockingPane);
					break;
				case EventSourceType.OSC:
					this.SortReference = new AspectList(this.DisableWindow, this.GenerateDockingPane);
					break;
				case EventSourceType.MIDI:
					this.SortReference = new EmulatorConverter(this.DisableWindow, this.GenerateDockingPane);
					break;
				case EventSourceType.GPI:
					this.SortReference = new NodeType(this.DisableWindow, this.GenerateDockingPane);
					break;
				default:
					this.SortReference = null;
					break;
			}
			if (this.SortReference != null)
				this.SortReference.firstName += this.UncheckMethod;
		}

		/// <summary>
		/// DatabaseSerializer.InsertSymbol calls this before removing the module; unsubscribing
		/// stops the dropped handler from reaching timerInstance.
		/// </summary>
		public override void DisconnectAspect() {
			if (this.SortReference != null) {
				this.SortReference.firstName -= this.UncheckMethod;
				this.SortReference = null;
			}
		}

		public void AttachNode(bool hide) {
			this.SortReference?.RemoveResource(hide);
		}

		public Teltanex InsertSymbol() {
			// Stores syncObjectCache as the input slot and GenerateDockingPane as the output slot.
			// The configuration is kept only when the handler is a PluginLayout.
			return new Teltanex(this.syncObjectCache, this.GenerateDockingPane, this.ExitActivator, this.SortReference as PluginLayout);
		}

		public void CheckMenuItem(ConfigureEventSourceValueEventArgs config) {
			this.SortReference?.DisconnectEditor(config.Settings);
		}

		public EventSourceValueEventArgs CopyEmulator() {
			// The settings are null when there is no handler or when ClearMenu returns another
			// type.
			return new EventSourceValueEventArgs(this.syncObjectCache, this.ExitActivator, this.SortReference?.ClearMenu() as EventSourceSettingsValueEventArgs);
		}
	}
}
