/*
 * Connects a view model to the recorder routing service and mirrors the state that the service
 * pushes back. The constructor attaches handlers to three events of the nested callback and then
 * connects, using a context obtained from the provider. When the callback reports an active
 * subscription, the view model asks the service for its initial state. Owner names and channel
 * count updates then arrive through the callback's events; the view model stores them and raises
 * property change notifications. Each command method forwards to the service only when
 * `ServiceIsReady` is true, and does nothing otherwise. The callback also raises route-name,
 * selection and routability events, which this view model does not handle itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Strings;

namespace PRIRORA.Routing.ViewModels.RecorderRouting
{
    public class RecorderRoutingViewModel :
        ServiceClientViewModel<IRecorderRoutingService, IRecorderRoutingServiceCallback>
    {
        /// <summary>
        /// Shared as the event id by every trace call in the nested callback class.
        /// </summary>
        private const int TraceId = 0;

        private readonly RecorderRoutingServiceCallback callback;
        private readonly IServiceClientContextProvider contextProvider;
        /// <summary>
        /// Holds one owner name per channel block, eight in all, each starting as an empty string.
        /// Slot i holds the owner of block i + 1, so the list can hold block ids 1 through 8.
        /// </summary>
        private readonly List<string> channelBlockOwnershipNames = Enumerable.Range(0, 8).Select((lines) => string.Empty).ToList();
        #region trace

        /// <summary>
        /// Passed to the base class at construction, so the base class logs under this source name.
        /// </summary>
        private static readonly SeverityTraceSource severityTraceSourceInstance =
            new SeverityTraceSource("Routing.ViewModels.RecorderRouting.RecorderRoutingViewModel",
                SourceLevels.Information);

        #endregion

        #region coreMethods
        //------------------------------------------------------------------
        // RecorderRoutingViewModel
        //
        // Constructor.
        //
        //------------------------------------------------------------------
        public RecorderRoutingViewModel
            (RecorderRoutingServiceCallback callback, IServiceClientContextProvider contextProvider)
            : base(severityTraceSourceInstance)
        {
            this.callback = callback;
            // The handlers are attached before `ConnectToService`, so that callback events raised
            // once the connection is up reach this view model.
            Callback.SubscriptionStateChanged += HandleSubscriptionStateChanged;
            Callback.ChannelBlockOwnerNameChanged += HandleChannelBlockOwnerNameChanged;
            Callback.ChannelCountPerBlockChanged += HandleChannelCountPerBlockChanged;
            this.contextProvider = contextProvider;
            // The full type name of this instance is the calling context used to get the service
            // client context.
            ConnectToService(Callback, this.contextProvider.GetServiceClientContext(GetType().ToString()));
        }


        //------------------------------------------------------------------
        // Callback
        //
        // The callback object
        //------------------------------------------------------------------
        public RecorderRoutingServiceCallback Callback => callback;
        #endregion

        #region dataProperties

        /// <summary>
        /// Returns the same list instance every time and updates it in place. Because the reference
        /// never changes, a notification is raised explicitly after each update.
        /// </summary>
        public List<string> ChannelBlockOwnershipNames => channelBlockOwnershipNames;


        /// <summary>
        /// Stays 1 until the service reports a channel count.
        /// </summary>
        public short ChannelCountPerBlock { get; private set; } = 1;
        #endregion

        private void HandleSubscriptionStateChanged(object eventProvider, EventArgs eventArgs)
        {
            // Only a change to the subscribed state triggers the request; a change to unsubscribed
            // does nothing here.
            if (Callback.IsSubscribed) AccessService(item => item.GetInitialState());
        }


        private void HandleChannelCountPerBlockChanged(object eventProvider, ChannelCountPerBlockEventArgs eventArgs)
        {
            // The int is narrowed to 16 bits in the default unchecked context, so 40000 would be
            // stored as -25536.
            ChannelCountPerBlock = (short)eventArgs.ChannelCountPerBlock;
            OnPropertyChanged("ChannelCountPerBlock");
        }


        private void HandleChannelBlockOwnerNameChanged(object eventProvider, ChannelBlockOwnerNameEventArgs eventArgs)
        {
            // Block ids are 1-based, so an id of zero or below is ignored. For example, id 3 is
            // written to index 2.
            if (eventArgs.ChannelBlockId <= 0) return;
            ChannelBlockOwnershipNames[eventArgs.ChannelBlockId - 1] = eventArgs.ChannelBlockOwner;
            OnPropertyChanged("ChannelBlockOwnershipNames");
        }
        //------------------------------------------------------------------
        // GetCurrentServiceVersion
        //
        // Returns the current version of the service that this 
        // object is a client to.
        //------------------------------------------------------------------
        public int GetCurrentServiceVersion()
        {
            // Stays 0 when the service is not ready, and also if the lambda never runs, because
            // the result comes only from the captured local that the lambda assigns.
            var serviceVersion = 0;
            if (!ServiceIsReady) return serviceVersion;
            AccessService(item => serviceVersion = item.GetCurrentServiceVersion());
            return serviceVersion;
        }

        //------------------------------------------------------------------
        // SetChannelBlockIds
        //
        // Set the channel blocks that are for recorder routing.
        // Step 2 in the 5-step parallel-task recorder routing operation.
        //------------------------------------------------------------------
        public void SetChannelBlockIds(int[] channelBlockIds)
        {
            PriroraAssert.Assert((channelBlockIds != null), "channelBlockIds is null.");
            if (!ServiceIsReady) return;
            // Passes the whole array in one call to the service's `SetChannelBlockId`.
            AccessService(item => item.SetChannelBlockId(channelBlockIds));
        }

        //------------------------------------------------------------------
        // SetSelectedRecorder
        //
        // Set the recorder to associate with the previously specified 
        // channel blocks. Step 3 in the 5-step parallel-task recorder
        // routing operation.
        //------------------------------------------------------------------
        public void SetSelectedRecorder
            (AssignerRegularity recorderRegularity, int recorderRegular, int recorderIndex)
        {
            // Like the other command methods, this silently skips the call when the service is not
            // ready, without reporting an error.
            if (!ServiceIsReady) return;
            AccessService(item => item.SetSelectedRecorder(recorderRegularity, recorderRegular, recorderIndex));
        }

        //------------------------------------------------------------------
        // SetSelectedRecorder
        //
        // Same as previous SetSelectedRecorder, but takes a recorderHostId
        // instead.
        //------------------------------------------------------------------
        public void SetSelectedRecorder(RecorderHostId recorderHostId)
        {
            // Unpacks the host id into its regularity, regular number and index, then reuses the
            // overload above, including its readiness check.
            SetSelectedRecorder(recorderHostId.RecorderRegularity, recorderHostId.RecorderRegular,
                recorderHostId.RecorderIndex);
        }

        //------------------------------------------------------------------
        // MakeRecorderRoutes
        // 
        // Step 4 in the 5-step parallel-task recorder routing operation.
        //------------------------------------------------------------------
        public void MakeRecorderRoutes()
        {
            if (!ServiceIsReady) return;
            AccessService(item => item.MakeRecorderRoutes());
        }

        //------------------------------------------------------------------
        // ClearDestinations
        //
        // Clear the destinations of the selected channel blocks.
        //------------------------------------------------------------------
        public void ClearDestinations()
        {
            if (!ServiceIsReady) return;
            AccessService(item => item.ClearDestinations());
        }

        //------------------------------------------------------------------
        // ClearAll
        //
        // Clear everything.
        //------------------------------------------------------------------
        public void ClearAll()
        {
            if (!ServiceIsReady) return;
            AccessService(item => item.ClearAll());
        }

        //------------------------------------------------------------------
        // RecorderRoutingServiceCallback is the concrete callback 
        // implementation for this application. It provides callback
        // methods through the implementation of the 
        // IRecorderRoutingServiceCallback interface. Also provides events
        // that other objects can subscribe to. These events are how this
        // class communicates changes in the recorder routing service to
        // concerned objects outside this class.
        //------------------------------------------------------------------
        public class RecorderRoutingServiceCallback : ServiceCallback<IRecorderRoutingService>,
            IRecorderRoutingServiceCallback
        {
            /// <summary>
            /// The version returned by `GetCurrentCallbackServiceVersion`, which always returns 1.
            /// </summary>
            private const int CallbackServiceVersion = 1;
            public RecorderRoutingServiceCallback() { }
            /// <summary>
            /// A trace source separate from the view model's, so that callback activity logs under
            /// its own name.
            /// </summary>
            private static SeverityTraceSource traceSource =
                new SeverityTraceSource("RecorderRoutingServiceCallback", SourceLevels.Information);
            #region helperMethods
            public int GetCurrentCallbackServiceVersion()
            {
                traceSource.TraceEvent(TraceEventType.Verbose, TraceId,
                    string.Format(
                        "GetCurrentCallbackServiceVersion called, version = {0}.", CallbackServiceVersion));

                return CallbackServiceVersion;
            }
            #endregion

            #region ChannelBlockOwnerNameChanged
            public event EventHandler<ChannelBlockOwnerNameEventArgs> ChannelBlockOwnerNameChanged;

            private void OnChannelBlockOwnerNameChanged(int channelBlockId, string channelBlockOwnerName)
            {
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot cause a null invocation. The sender passed is null.
                var handler = ChannelBlockOwnerNameChanged;
                if (handler != null)
                    handler(null,
                        new ChannelBlockOwnerNameEventArgs(channelBlockId, channelBlockOwnerName));

            }
            /// <summary>
            /// Implemented explicitly, so this method can only be called through the interface,
            /// unlike the public handlers below.
            /// </summary>
            void IRecorderRoutingServiceCallback.HandleChannelBlockOwnerNameChanged(int channelBlockId, string channelBlockOwnerName)
            {
                // The event is raised before the trace, so the trace line is written after all
                // subscribers have run.
                OnChannelBlockOwnerNameChanged(channelBlockId, channelBlockOwnerName);
                traceSource.TraceEvent(TraceEventType.Verbose, TraceId,
                    string.Format(
                        "{0} called with channelBlockId {1} and channelBlockOwnerName \"{2}\".",
                        "HandleChannelBlockOwnerNameChanged", channelBlockId, channelBlockOwnerName));
            }
            #endregion --- ChannelBlockOwnerNameChanged ---

            #region ChannelCountPerBlockChanged
            public event EventHandler<ChannelCountPerBlockEventArgs> ChannelCountPerBlockChanged;

            /// <summary>
            /// Raises `ChannelCountPerBlockChanged` with a null sender, in the same way the other
            /// raise methods do.
            /// </summary>
            private void UpdateClient(int channelCountPerBlock)
            {
                var handler = ChannelCountPerBlockChanged;
                if (handler != null)
                    handler(null, new ChannelCountPerBlockEventArgs(channelCountPerBlock));
            }
            public void HandleChannelCountPerBlockChanged(int channelCountPerBlock)
            {
                UpdateClient(channelCountPerBlock);
                traceSource.TraceEvent(TraceEventType.Verbose, TraceId,
                    string.Format(
                        "{0} called with channelCountPerBlock {1}.",
                        "HandleChannelCountPerBlockChanged", channelCountPerBlock));
            }
            #endregion --- ChannelCountPerBlockChanged ---

            #region ChannelBlockReturnRouteNamesChanged
            public event EventHandler<ChannelBlockRouteNamesEventArgs> ChannelBlockReturnRouteNamesChanged;

            private void OnChannelBlockReturnRouteNamesChanged(string[] channelBlockReturnRouteNames)
            {
                var handler = ChannelBlockReturnRouteNamesChanged;
                if (handler != null) handler(null, new ChannelBlockRouteNamesEventArgs(channelBlockReturnRouteNames));
            }
            public void HandleChannelBlockReturnRouteNamesChanged(string[] channelBlockReturnRouteNames)
            {
                // The `ShouldTrace` check avoids joining the array into a string when verbose
                // tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, TraceId,
                            "HandleChannelBlockReturnRouteNamesChanged called with channelBlockReturnRouteNames \"" +
                            StringUtils.ArrayToString(channelBlockReturnRouteNames, ", ") + "\".");
                }

                // Unlike the earlier handlers, this one traces first and raises the event
                // afterwards.
                OnChannelBlockReturnRouteNamesChanged(channelBlockReturnRouteNames);
            }
            #endregion --- ChannelBlockReturnRouteNamesChanged ----

            #region ChannelSendRouteNamesChanged
            public event EventHandler<ChannelBlockRouteNamesEventArgs> ChannelSendRouteNamesChanged;

            /// <summary>
            /// Uses the same event args type as the return route names, so subscribers cannot tell
            /// the two apart by type and must rely on which event fired.
            /// </summary>
            private void OnChannelSendRouteNamesChanged(string[] channelSendRouteNames)
            {
                var handler = ChannelSendRouteNamesChanged;
                if (handler != null) handler(null, new ChannelBlockRouteNamesEventArgs(channelSendRouteNames));
            }
            /// <summary>
            /// The method name refers to channel block send routes, but it raises
            /// `ChannelSendRouteNamesChanged`.
            /// </summary>
            public void HandleChannelBlockSendRouteNamesChanged(string[] channelBlockSendRouteNames)
            {
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, TraceId,
                            "HandleChannelBlockSendRouteNamesChanged called with channelBlockSendRouteNames \"" +
                            StringUtils.ArrayToString(channelBlockSendRouteNames, ", ") + "\".");
                }

                OnChannelSendRouteNamesChanged(channelBlockSendRouteNames);
            }

            #endregion ---- ChannelSendRouteNamesChanged ----

            #region SelectedChannelBlockIdsChanged
            public event EventHandler<ChannelBlockIdArrayEventArgs> SelectedChannelBlockIdsChanged;

            private void OnSelectedChannelBlockIdsChanged(int[] channelBlockIds)
            {
                var handler = SelectedChannelBlockIdsChanged;
                if (handler != null)
                    handler(null, new ChannelBlockIdArrayEventArgs(channelBlockIds));
            }
            public void HandleSelectedChannelBlockIdsChanged(int[] channelBlockIds)
            {
                OnSelectedChannelBlockIdsChanged(channelBlockIds);
                // Unlike the route-name handlers, this builds the trace string even when verbose
                // tracing is off.
                traceSource.TraceEvent(TraceEventType.Verbose, TraceId,
                    "HandleSelectedChannelBlockIdsChanged called with channelBlockIds " +
                    StringUtils.ArrayToString(channelBlockIds, " ") + ".");
            }
            #endregion ---- SelectedChannelBlockIdsChanged ----

            #region HasRecorderRoutabilityChanged
            public event EventHandler<BoolListValueEventArgs> HasRecorderRoutabilityChanged;

            /// <summary>
            /// The list order matters: index 0 is canMakeAll, 1 is canClearDestinations and 2 is
            /// canClearAll. Unlike the other raise methods, the sender here is the callback itself,
            /// and subclasses can override this method.
            /// </summary>
            protected virtual void OnHasRecorderRoutabilityChanged(bool canMakeAll, bool canClearDestinations, bool canClearAll)
            {
                var handler = HasRecorderRoutabilityChanged;
                if (handler != null)
                    handler(this,
                        new BoolListValueEventArgs(new List<bool> { canMakeAll, canClearDestinations, canClearAll }));
            }

            public void HandleHasRecorderRoutabilityChanged(bool canMakeAll, bool canClearDestinations, bool canClearAll)
            {
                // Writes no trace, unlike the other handlers.
                OnHasRecorderRoutabilityChanged(canMakeAll, canClearDestinations, canClearAll);
            }
            #endregion ---- HasRecorderRoutabilityChanged ----
        }
    }
}
