using System;
using System.Diagnostics;
using System.Threading.Tasks;
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    /// <summary>
    ///     See EventSourceHost
    ///     Supports an event that is triggered by the arrival of a cue event.
    /// </summary>
    internal class ViewTreeRegistryTree : CommandFactoryRegistryTree
    {
        #region Private fields.

        protected int lineList = 0;
        protected int namesLength = 0;

        protected OutputAction userDataInitialized;
        private OutputAction.DoFireFn nextUri;

        /// <summary>
        /// A delegate to DisposeDatabase shared by the hook and CopyNetwork. A null index means
        /// nothing is chained on.
        /// </summary>
        private readonly Action<int?> captionDisposed;

        #endregion

        #region Class life.

        public ViewTreeRegistryTree(int eventSource, int mnemonic) : base(eventSource, mnemonic)
        {
            // lineList and namesLength will be set through RebuildConfig
            captionDisposed = DisposeDatabase;
        }

        #endregion

        public int DisconnectSymbol
        {
            get
            {
                return lineList;
            }
        }

        public int InsertConfig
        {
            get
            {
                return namesLength;
            }
        }

        #region Private methods

        private static readonly SeverityTraceSource lockSet = new SeverityTraceSource("CueOutputActionEventSourceHost", true);

        protected OutputAction SearchComponent()
        {
            return Singleton<EventManager>.Instance.IOActionProvider != null
                       ? Singleton<EventManager>.Instance.IOActionProvider.RegisterToolbar(lineList, namesLength)
                       : null;
        }


        public override void DeleteSolution()
        {
            OpenActivator();
            base.DeleteSolution();

            // The lookup returns null when no IO action provider exists, and the source then stays
            // unwired.
            userDataInitialized = SearchComponent();
            if (userDataInitialized != null)
            {
                // The original DoFire is captured only while none is held (a new target clears it),
                // so a second wiring does not capture this object's own hook and then call itself.
                if (nextUri == null)
                    nextUri = userDataInitialized.DoFire;

                userDataInitialized.DoFire = FindAddin;
            }
        }

        public override void OpenActivator()
        {
            // Restores the original handler so that the output action works unhooked once this
            // source is released.
            if (userDataInitialized != null)
                userDataInitialized.DoFire = nextUri;

            base.OpenActivator();
        }

        public override void CopyNetwork(bool fired)
        {
            if (fired)
            {
                // Instant world record for most convoluted data-flow.
                captionDisposed(null);
            }
        }

        /// <summary>
        /// Sends a true then a false pulse in one pass, so the event sees a momentary fire.
        /// </summary>
        private void SortNetwork()
        {
            try
            {
                try
                {
                    Utils.StoreEventArgsStubLoader.SplitStore("CueOutputActionEventSourceHost");

                    OrderLine = BoolValueEventArgs.True;
                    OrderLine = BoolValueEventArgs.False;
                }
                catch (Exception e)
                {
                    lockSet.TraceEvent(TraceEventType.Error,
                                     0,
                                     "ThreadCallback: Exception: {0}",
                                     e);

                    //  Don't swallow exception.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        // Rethrown only when the process is set to terminate on unhandled
                        // exceptions; otherwise the exception is logged and dropped.
                        throw;
                    }
                }
            }
            finally
            {
                // Runs even on rethrow, so it is always paired with the SplitStore call above.
                Utils.StoreEventArgsStubLoader.DisconnectDialog();
            }
        }

        private void FindAddin(int index)
        {
            captionDisposed(index);
        }

        private void DisposeDatabase(int? index)
        {
            // DoFire is sometimes fired from the event source thread. THe call below may result
            // in a call to SendMessages, which must be invoked on the message router's thread.
            //
            // In addition, executing the actions might require some real work, so DoFire can be
            // invoked and return, but the actionlist may have 100 milliseconds to go before it's
            // done. 

            Task.Factory.StartNew(SortNetwork);

            // The original handler still runs, so hooking the output action does not stop its
            // normal behaviour.
            if (nextUri != null && index.HasValue)
            {
                nextUri(index.Value);
            }
        }

        #endregion

        public void RebuildConfig(int cueId, int outputActionIndex)
        {
            // Rewire only on a change. OpenActivator runs with the old ids so that the old action
            // is unhooked before the new ids are set.
            if (lineList != cueId || namesLength != outputActionIndex)
            {
                OpenActivator();
                userDataInitialized = null;
                nextUri = null;

                lineList = cueId;
                namesLength = outputActionIndex;

                DeleteSolution();
            }
        }

        /// <see cref="ProcessStreamRegistryTree.DetachAction(MenuItemAttributeRegistryTree,SymbolRegistryTree)" />
        public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree eventSource, SymbolRegistryTree mnemonic)
        {
            var parameters = eventSource as ViewTreeRegistryTree.ContextServiceRegistryTree;
            if (parameters != null)
            {
                RebuildConfig(parameters.ExtractPlugin, parameters.UpdateAssembly);
            }
        }

        /// <see cref="ProcessStreamRegistryTree.RegisterSymbol(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs)" />
        public override void RegisterSymbol(EventModuleSettingsValueEventArgs MixEventParameters)
        {
            var eventSourceParameters = MixEventParameters as CueEventSourceSettingsValueEventArgs;
            if (eventSourceParameters != null)
            {
                RebuildConfig(eventSourceParameters.CueUniqueId, eventSourceParameters.OutputActionIndex);
            }
        }

        /// <see cref="ProcessStreamRegistryTree.UpdateStream()" />
        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream()
        {
            return new ContextServiceRegistryTree(urlList, cancelInitialized, lineList, namesLength);
        }

        /// <see cref="ProcessStreamRegistryTree.SelectAction()" />
        public override EventModuleSettingsValueEventArgs SelectAction()
        {
            var eventSourceParametersValueEventArgs = new CueEventSourceSettingsValueEventArgs(urlList, cancelInitialized, lineList, namesLength);

            return eventSourceParametersValueEventArgs;
        }

        #region Nested classes

        /// <summary>
        ///     The Memento for CueEventSource.
        /// </summary>
        //  N.B. Don' change the ProtoMember or Class names of this class since this will cause changes to PersistentStore attribute data.
        [ProtoContract]
        public class ContextServiceRegistryTree : CommandFactoryRegistryTree.DatabaseAttributeRegistryTree
        {
            #region Instance lifetime

            /// <summary>
            ///     Used by deserialiser, public for unit testing only.
            /// </summary>
            public ContextServiceRegistryTree()
            {
            }

            /// <see cref="ProcessStreamRegistryTree.MenuItemAttributeRegistryTree.#ctor(System.Int32,System.Int32)" />
            public ContextServiceRegistryTree(int eventSource, int mnemonic, int parentVersion,
                                      int childUrl) : base(eventSource, mnemonic)
            {
                lockSet = parentVersion;
                lastOptions = childUrl;
            }

            #endregion

            #region Instance state.

            /// <summary>
            ///     The CUE ID.
            /// </summary>
            [ProtoMember(1)]
            private readonly int lockSet;

            /// <summary>
            ///     This is the reference to the output action being watched.
            /// </summary>
            [ProtoMember(2)]
            private readonly int lastOptions;

            #endregion
            public int ExtractPlugin
            {
                get
                {
                    return lockSet;
                }
            }

            public int UpdateAssembly
            {
                get
                {
                    return lastOptions;
                }
            }
        }

        #endregion
    }
}
