/*
 * Holds one event-destination type in LoadWindow and keeps a matching helper object in
 * QuoteSymbol, which the NavigateSolution override picks by that type. The public methods pass
 * options, flags and settings on to that helper and do nothing when it is null. CheckMenuItem
 * saves the state into a GroupHelperRegistryTree that protobuf-net can serialize. The
 * three-argument constructor rebuilds an instance from such a snapshot and hands the stored group
 * data to the helper through DetachAction. ExtractBuilder packs the same state into event
 * arguments.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    public class VectorListRegistryTree : FunctionInfoRegistryTree<EventDestinationType>
    {
        /// <summary>
        /// Snapshot of a VectorListRegistryTree for protobuf-net; tags 1 to 4 identify the stored
        /// values, so renumbering them breaks reading data written earlier.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class GroupHelperRegistryTree : ProjectMemento
        {

            [ProtoBuf.ProtoMember(1)]
            private readonly int parentVersion;
            [ProtoBuf.ProtoMember(2)]
            private readonly int lineList;
            [ProtoBuf.ProtoMember(3)] //EventDestinationType
            private readonly EventDestinationType userDataInitialized;

            [ProtoBuf.ProtoMember(4)]
            private readonly ConnectionEditorRegistryTree.GroupDictionaryRegistryTree keywordsPosition;

            /// <summary>
            /// Parameterless constructor gives protobuf-net a way to create an instance before it
            /// fills the fields during deserialization.
            /// </summary>
            public GroupHelperRegistryTree()
            {

            }

            public GroupHelperRegistryTree ( int urlList, int cancelInitialized, EventDestinationType parentVersion, ConnectionEditorRegistryTree childUrl )
            {
                this.parentVersion = urlList;
                lineList = cancelInitialized;
                userDataInitialized = parentVersion;
                // Null when childUrl is null or when UpdateStream returns something other than a
                // GroupDictionaryRegistryTree.
                this.keywordsPosition = childUrl?.UpdateStream() as ConnectionEditorRegistryTree.GroupDictionaryRegistryTree;
            }

            public int UpdateStream
            {
                get
                {
                    return parentVersion;
                }
            }

            public int UncheckReference
            {
                get
                {
                    return lineList;
                }
            }

            public EventDestinationType TestOutline
            {
                get
                {
                    return userDataInitialized;
                }
            }

            public ConnectionEditorRegistryTree.GroupDictionaryRegistryTree AttachNode
            {
                get
                {
                    return keywordsPosition;
                }
            }
        }


        public VectorListRegistryTree ( int urlList, int cancelInitialized ) : base(urlList, cancelInitialized)
        {
        }

        /// <summary>
        /// Restores from a snapshot: its UncheckReference becomes the second base argument, its
        /// UpdateStream value is not read here, and urlList comes from the caller.
        /// </summary>
        public VectorListRegistryTree ( int urlList, GroupHelperRegistryTree cancelInitialized, SymbolRegistryTree parentVersion ) : base(urlList, cancelInitialized.UncheckReference)
        {
            LoadWindow = cancelInitialized.TestOutline;
            if (QuoteSymbol != null)
            {
                // Runs only if a helper exists after LoadWindow is assigned; AttachNode may be
                // null when the snapshot was taken without a ConnectionEditorRegistryTree helper.
                QuoteSymbol.DetachAction(cancelInitialized.AttachNode, parentVersion);
            }
        }

        /// <summary>
        /// Each listed destination type gets its own helper built from SortForm and
        /// DisconnectDialog; any other value leaves QuoteSymbol null, so the forwarding methods
        /// below do nothing.
        /// </summary>
        protected override void NavigateSolution ()
        {
            switch(LoadWindow)
            {
                case EventDestinationType.Destination:
                    QuoteSymbol = new ContextHelperRegistryTree(SortForm, DisconnectDialog);
                    break;
                case EventDestinationType.PowerUps:
                    QuoteSymbol = new BitmapCollectionRegistryTree(SortForm, DisconnectDialog);
                    break;
                case EventDestinationType.Programming:
                    QuoteSymbol = new NodeServiceRegistryTree(SortForm, DisconnectDialog);
                    break;
                case EventDestinationType.IO:
                    QuoteSymbol = new ContextScopeRegistryTree(SortForm, DisconnectDialog);
                    break;
                case EventDestinationType.Diagnostics:
                    QuoteSymbol = new DockingPaneSettingsRegistryTree(SortForm, DisconnectDialog);
                    break;
                case EventDestinationType.Scripting:
                    QuoteSymbol = new ConfigManagerRegistryTree(SortForm, DisconnectDialog);
                    break;
                default:
                    QuoteSymbol = null;
                    break;
            }
        }

        /// <summary>
        /// Drops the helper; later forwarding calls do nothing until a new helper is created.
        /// </summary>
        public override void QuoteOptions ()
        {
            QuoteSymbol = null;
        }

        public void RebuildImage ( EventArgs urlList )
        {
            if (QuoteSymbol != null)
                QuoteSymbol.OrderLine = urlList;
        }

        public void ResolveDockingPane ( bool urlList )
        {
            if (QuoteSymbol != null)
                QuoteSymbol.CopyNetwork(urlList);
        }


        /// <summary>
        /// Stores cancelInitialized, DisconnectDialog and LoadWindow; the group data is kept only
        /// when the helper is a ConnectionEditorRegistryTree and is null otherwise.
        /// </summary>
        public GroupHelperRegistryTree CheckMenuItem ()
        {
            return new GroupHelperRegistryTree(cancelInitialized, DisconnectDialog, LoadWindow, QuoteSymbol as ConnectionEditorRegistryTree);
        }

        public void HideMethod ( ConfigureEventDestinationValueEventArgs urlList )
        {
            // urlList is read only when a helper exists, so a null argument throws only in that
            // case.
            if (QuoteSymbol != null)
                QuoteSymbol.RegisterSymbol(urlList.Settings);
        }

        public EventDestinationValueEventArgs ExtractBuilder ()
        {
            // The settings part is null when there is no helper or when SelectAction returns
            // another type.
            EventDestinationValueEventArgs e = new EventDestinationValueEventArgs(cancelInitialized, LoadWindow, QuoteSymbol?.SelectAction() as EventDestinationSettingsValueEventArgs);
            return e;
        }
    }
}
