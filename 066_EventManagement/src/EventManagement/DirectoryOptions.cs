/*
 * An event destination component whose type, set through the inherited ExitActivator property,
 * decides which handler object SortReference holds. Each type change runs QuoteReference, and the
 * base setter disposes the old handler before deploying the new one. The other methods hand
 * settings, change arguments and flags on to that handler and do nothing when there is none.
 * ActivityQueue is the protobuf proxy written by InsertSymbol and read back by the proxy
 * constructor, which restores the type first and then gives the saved settings to the new handler.
 */
namespace EventManagement
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using System;
    using ProtoBuf;

    public class DirectoryOptions : EmulatorFactory<EventDestinationType>
    {
        public DirectoryOptions(int eventId, int componentId) : base(eventId, componentId)
        { }

        /// <summary>
        /// The component id comes from the proxy, but the base constructor draws a new random
        /// unique id instead of using the proxy's NavigateStream.
        /// </summary>
        public DirectoryOptions(int eventId, ActivityQueue proxy, Window owner) : base(eventId, proxy.DisposeMethod)
        {
            // This must come before the handler check: setting the type runs QuoteReference, which
            // creates the handler that receives the saved settings. A type without a handler
            // leaves SortReference null, and the settings are dropped.
            ExitActivator = proxy.QuoteDialog;

            if (SortReference != null)
            {
                SortReference.FormatDialog(proxy.InsertOutline, owner);
            }
        }

        protected override void QuoteReference()
        {
            // Each of the five known types gets its own handler class, built from the event id and
            // component id. Any other value, including the default set by the base constructor,
            // leaves no handler.
            switch (ExitActivator)
            {
                case EventDestinationType.Tcp:
                    SortReference = new PaneHelper(DisableWindow, GenerateDockingPane);
                    return;
                case EventDestinationType.Multicast:
                    SortReference = new VectorCollection(DisableWindow, GenerateDockingPane);
                    return;
                case EventDestinationType.Physical:
                    SortReference = new ActionStream(DisableWindow, GenerateDockingPane);
                    return;
                case EventDestinationType.Loop:
                    SortReference = new EmulatorSettings(DisableWindow, GenerateDockingPane);
                    return;
                case EventDestinationType.Interval:
                    SortReference = new EditorSite(DisableWindow, GenerateDockingPane);
                    return;
                default:
                    SortReference = null;
                    return;
            }
        }

        /// <summary>
        /// Clearing through the protected setter disposes the current handler.
        /// </summary>
        public override void DisconnectAspect()
        {
            SortReference = null;
        }

        /// <summary>
        /// The owning Window calls this for every destination when one of its sources changes.
        /// </summary>
        public void CleanAddin(EventArgs args)
        {
            if (SortReference != null)
            {
                SortReference.RebuildNetwork = args;
            }
        }

        public void AttachNode(bool value)
        {
            if (SortReference != null)
            {
                SortReference.RemoveResource(value);
            }
        }

        public ActivityQueue InsertSymbol()
        {
            // Settings are kept only when the handler is a ToolboxFactory; otherwise the proxy
            // carries null settings.
            return new ActivityQueue(syncObjectCache, GenerateDockingPane, ExitActivator, SortReference as ToolboxFactory);
        }

        public void CheckMenuItem(ConfigureEventDestinationValueEventArgs args)
        {
            if (SortReference != null)
            {
                SortReference.DisconnectEditor(args.Settings);
            }
        }

        public EventDestinationValueEventArgs NavigateDialog()
        {
            // The settings stay null when there is no handler or when the handler's result is not
            // EventDestinationSettingsValueEventArgs.
            var info = new EventDestinationValueEventArgs(syncObjectCache, ExitActivator, SortReference != null ? SortReference.ClearMenu() as EventDestinationSettingsValueEventArgs : null);
            return info;
        }

        /// <summary>
        /// The ProtoMember numbers 1 to 4 define the serialized layout, so changing them breaks
        /// data that is already stored. The empty constructor is used during deserialization.
        /// </summary>
        [ProtoContract]
        public class ActivityQueue : ProjectMemento
        {
            /// <summary>
            ///     The unique identifier of this event destination serialization proxy.
            /// </summary>
            [ProtoMember(1)]
            private readonly int uniqueId;

            /// <summary>
            ///     The identifier of the event destination.
            /// </summary>
            [ProtoMember(2)]
            private readonly int componentId;

            /// <summary>
            ///     The event destination type.
            /// </summary>
            [ProtoMember(3)]
            private readonly EventDestinationType type;

            /// <summary>
            ///     The serialization proxy for the <see cref="ToolboxFactory" />.
            /// </summary>
            [ProtoMember(4)]
            private readonly ToolboxFactory.FunctionTable settings;

            public ActivityQueue()
            {
            }

            public ActivityQueue(int uniqueId, int componentId, EventDestinationType type, ToolboxFactory provider)
            {
                this.uniqueId = uniqueId;
                this.componentId = componentId;
                this.type = type;
                // A null provider, or a result of another type, stores null settings, and the
                // proxy constructor then passes that null to FormatDialog.
                settings = provider != null ? provider.GenerateOutline() as ToolboxFactory.FunctionTable : null;
            }

            /// <summary>
            ///     Gets the unique identifier of this event destination serialization proxy.
            /// </summary>
            public int NavigateStream
            {
                get
                {
                    return uniqueId;
                }
            }

            /// <summary>
            ///     Gets the identifier of the event destination.
            /// </summary>
            public int DisposeMethod
            {
                get
                {
                    return componentId;
                }
            }

            /// <summary>
            ///     Gets the event destination type.
            /// </summary>
            public EventDestinationType QuoteDialog
            {
                get
                {
                    return type;
                }
            }

            /// <summary>
            ///     Gets the serialization proxy for the <see cref="ToolboxFactory" />.
            /// </summary>
            public ToolboxFactory.FunctionTable InsertOutline
            {
                get
                {
                    return settings;
                }
            }
        }
    }
}
