namespace EventManagement
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using ProtoBuf;
    
    
    ///<summary>A record and logical folder which bundles related serializers and their relationship to each other.</summary>
    public class AspectTreeRegistryTree : FunctionInfoRegistryTree<EventSourceType>
    {
        /// <summary>Creates a new serializer record and logical folder with specified version.</summary>
        /// <param name="cancelInitialized">Service pack version number.</param>
        public AspectTreeRegistryTree(Int32 urlList, Int32 cancelInitialized)
            : base(urlList, cancelInitialized)
        {
        }
        
        /// <summary>Clones a new serializer record and logical folder with specified processor.</summary>
        /// <param name="cancelInitialized">Service pack version number.</param>
        /// <param name="parentVersion">Parameterized serializer information.</param>
        public AspectTreeRegistryTree(Int32 urlList, OutlineProviderRegistryTree cancelInitialized, SymbolRegistryTree parentVersion)
            : base(urlList, cancelInitialized.UncheckReference)
        {
            // Setting the source kind before the check matters, because the handler that is
            // checked next is expected to match the restored kind.
            LoadWindow = cancelInitialized.TestOutline;
            if (QuoteSymbol != null)
            {
                // Restores the handler's saved settings into the handler installed for the
                // restored source kind. When the restored kind maps to no handler, the saved
                // settings are dropped.
                QuoteSymbol.DetachAction(cancelInitialized.AttachNode, parentVersion);
            }
        }
        
        ///<summary>Occurs when serializer is initialized.</summary>
        public event EventHandler keywordsCount;
        
        ///<summary>Called when serializer is initialized.</summary>
        ///<param name="urlList">Sender of event.</param>
        ///<param name="cancelInitialized">Event data.</param>
        protected virtual void SplitStore(Object urlList, EventArgs cancelInitialized)
        {
            // Copying the delegate to a local means a subscriber removed on another thread after
            // the check cannot cause a null call.
            EventHandler handler = this.keywordsCount;
            if ((handler != null))
            {
                // The event is raised with this object as sender, not the forwarded urlList, so
                // subscribers see the registry tree rather than the inner handler.
                handler(this, cancelInitialized);
            }
        }
      
        ///<summary>Updates serializer information.</summary>
        protected override void NavigateSolution()
        {
            // Detaches the old handler first, so a replaced handler can no longer raise SplitStore
            // on this object and is not kept alive by the subscription.
            if (QuoteSymbol != null)
            {
                QuoteSymbol.userDataID -= SplitStore;
            }
            // Maps each source kind to one handler type. Any kind not listed here leaves no
            // handler installed.
            switch (LoadWindow)
            {
                case EventSourceType.Clip: // ==> process
                    {
                        QuoteSymbol = new ProcessInvokerRegistryTree(SortForm, DisconnectDialog);
                        break;
                    }
                case EventSourceType.Extension: // ==> plugin
                    {
                        QuoteSymbol = new PluginSerializerRegistryTree(SortForm, DisconnectDialog);
                        break;
                    }
                case EventSourceType.View: // ==> view
                    {
                        QuoteSymbol = new ViewTreeRegistryTree(SortForm, DisconnectDialog);
                        break;
                    }
                case EventSourceType.Control: // ==> control
                    {
                        QuoteSymbol = new ControlSerializerRegistryTree(SortForm, DisconnectDialog);
                        break;
                    }
                case EventSourceType.ViewSite: // network device / site item 
                    {
                        QuoteSymbol = new ViewSiteRegistryTree(SortForm, DisconnectDialog);
                        break;
                    }
                case EventSourceType.EvsSource: // ==> evs input
                    {
                        // Input and output sources share one handler type and differ only in the
                        // FaderStartAction passed in.
                        QuoteSymbol = new ConnectionSerializerRegistryTree(SortForm, DisconnectDialog, FaderStartAction.GaugeSupport);
                        break;
                    }
                case EventSourceType.EvsDestination: // ==> evs output
                    {
                        QuoteSymbol = new ConnectionSerializerRegistryTree(SortForm, DisconnectDialog, FaderStartAction.BeginSectionOver);
                        break;
                    }
                default:
                    {
                        // if none of the above, leave no processor installed
                        QuoteSymbol = null;
                        break;
                    }
            }
            // Subscribes only the handler installed just now. Together with the detach above, this
            // object is never subscribed to more than one handler at a time.
            if (QuoteSymbol != null)
            {
                
                QuoteSymbol.userDataID += SplitStore;
            }
        }
        
        ///<summary>Removes serializer information.</summary>
        public override void QuoteOptions()
        {
            // Unsubscribes before clearing the reference, so the dropped handler holds no delegate
            // back to this object.
            if (QuoteSymbol != null)
            {
                QuoteSymbol.userDataID -= SplitStore;
                QuoteSymbol = null;
            }
        }

        /// <summary>Sets database information.</summary>
        /// <param name="urlList">Serializer information.</param>
        public void ResolveDockingPane(Boolean urlList)
        {
            // With no handler installed, the flag is ignored.
            if (QuoteSymbol != null)
            {
                QuoteSymbol.CopyNetwork(urlList);
            }
        }

        /// <summary>Reutrns configured line lexer.</summary>
        /// <returns>New serializer information.</returns>
        public OutlineProviderRegistryTree CheckMenuItem()
        {
            // Only a handler that is a CommandFactoryRegistryTree contributes saved settings. For
            // any other handler, or none, the record stores null settings.
            return new OutlineProviderRegistryTree(cancelInitialized, DisconnectDialog, LoadWindow, QuoteSymbol as CommandFactoryRegistryTree);
        }

        ///<summary>Updates column response node.</summary>
        ///<param name="urlList">Information for update.</param>
        public void HideMethod(ConfigureEventSourceValueEventArgs urlList)
        {
            if (QuoteSymbol != null)
            {                
                // With no handler installed, the incoming settings are ignored.
                QuoteSymbol.RegisterSymbol(urlList.Settings);
            }
        }
        
        ///<summary>Returns comment information.</summary>
        ///<returns>Value information, may be null.</returns>
        public EventSourceValueEventArgs DisposeDirectory()
        {
            // The settings are null when no handler is installed, or when the handler returns
            // something that is not EventSourceSettingsValueEventArgs.
            EventSourceValueEventArgs returnValue = new EventSourceValueEventArgs(cancelInitialized, LoadWindow, (QuoteSymbol != null ? QuoteSymbol.SelectAction() : null) as EventSourceSettingsValueEventArgs);
            return returnValue;
        }
        
        ///<summary>Database information structure.</summary>
        [ProtoContract]
        public class OutlineProviderRegistryTree : ProjectMemento
        {
            /// <summary>Number of additional goto level offset processor was allowed to navigate into.</summary>
            [ProtoMember(1)]
            private readonly Int32 parentVersion;

            /// <summary>Number of additional refuse level offset processor was allowed to navigate into.</summary>
            [ProtoMember(2)]
            private readonly Int32 lineList;
            
            /// <summary>Serializer source.</summary>
            [ProtoMember(3)]
            private readonly EventSourceType userDataInitialized;

            /// <summary>Line information.</summary>
            [ProtoMember(4)]
            private readonly CommandFactoryRegistryTree.DatabaseAttributeRegistryTree keywordsPosition;

            /// <summary>Creates new database information.</summary>
            public OutlineProviderRegistryTree()
            {
            }

            /// <summary>Creates new database information.</summary>
            /// <param name="urlList">Process information.</param>
            /// <param name="cancelInitialized">Processor information, may be null.</param>
            /// <param name="parentVersion">Column information, may be null.</param>
            public OutlineProviderRegistryTree(int urlList, int cancelInitialized, EventSourceType parentVersion, CommandFactoryRegistryTree childUrl)
            {
                this.parentVersion = urlList;
                this.lineList = cancelInitialized;
                this.userDataInitialized = parentVersion;
                // Stores only the handler's snapshot and not the handler itself. A snapshot of any
                // other type becomes null.
                this.keywordsPosition = childUrl != null ? childUrl.UpdateStream() as CommandFactoryRegistryTree.DatabaseAttributeRegistryTree : null;
            }
            
            /// <summary>Number of additional goto level offset processors were allowed to navigate into.</summary>
            public int UpdateStream
            {
                get { return this.parentVersion; }
            }
            
            /// <summary>Number of additional refuse level offset processors were allowed to navigate into.</summary>
            public int UncheckReference
            {
                get { return this.lineList; }
            }
            
            /// <summary>Serializer source.</summary>
            public EventSourceType TestOutline
            {
                get { return this.userDataInitialized; }
            }
            
            /// <summary>Line information.</summary>
            public CommandFactoryRegistryTree.DatabaseAttributeRegistryTree AttachNode
            {
                get { return this.keywordsPosition; }
            }
        }
    }
}
