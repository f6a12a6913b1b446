namespace PRIRORA.SolraLor.Remote
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Linq;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Labelling;
    using PRIRORA.SolraLor.Tagging;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The callback instance on the NetQueryService client-proxy.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class NetQueryServiceCallback : ServiceCallback<INetQueryService>, INetQueryServiceCallback
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("NetQueryServiceCallback");

        #region INetQueryServiceCallback

        /// <summary>
        /// A domain was registered on the server.
        /// </summary>
        /// <param name="domainToken">The domain token.</param>
        void INetQueryServiceCallback.HandleDomainRegistered(Address domainToken)
        {
            // The class uses ConcurrencyMode.Multiple, so WCF may run this method on several
            // threads at once, alongside other callbacks. Subscribers must handle concurrent and
            // out-of-order notifications.
            try
            {
                // The thread is named before any subscriber runs, so diagnostics taken inside a
                // handler show which notification it is processing.
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainRegistered");
                // The null-conditional Invoke reads the delegate field once. Dispose can null the
                // event on another thread at the same moment, and this still never calls through a
                // null reference. Handlers run synchronously on the WCF callback thread, so a slow
                // subscriber delays the return of this callback.
                this.DomainRegistered?.Invoke(this, new RegistrationEventArgs<Address>(domainToken));
            }
            catch (Exception ex)
            {
                // Any exception from a subscriber is logged and swallowed, never rethrown. A
                // failing handler therefore cannot fault the callback channel or send an error
                // back to the server. The remaining subscribers in the invocation list are skipped
                // once one of them throws.
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainRegistered: Encountered exception: {ex}");
            }
            finally
            {
                // The debug name set at the start of the try is cleared here on every path,
                // including after a handler exception. This keeps a pooled callback thread from
                // carrying a stale name into the next callback it serves.
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// An domain is about to be deregistered from the server.
        /// </summary>
        /// <param name="domainToken">The domain token.</param>
        void INetQueryServiceCallback.HandleDomainToBeDeregistered(Address domainToken)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainToBeDeregistered");
                // This event is raised before the domain is removed on the server. Subscribers can
                // still act on the domain token while it is being handled.
                this.DomainToBeDeregistered?.Invoke(this, new RegistrationEventArgs<Address>(domainToken));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainToBeDeregistered: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A domain's name was changed.
        /// </summary>
        /// <param name="domainToken">The domain token.</param>
        /// <param name="name">The new name.</param>
        void INetQueryServiceCallback.HandleDomainNameChanged(Address domainToken, string name)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainNameChanged");
                // The callback carries only the new name, so the previous-name slot is filled with
                // string.Empty. Handlers must not rely on the old name from this event.
                this.DomainNameChanged?.Invoke(this, new NameChangedEventArgs<Address>(domainToken, string.Empty, name));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainNameChanged: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A domain's tags were changed.
        /// </summary>
        /// <param name="domainToken">The domain token.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="globalTags">The global tags.</param>
        void INetQueryServiceCallback.HandleDomainTagsChanged(Address domainToken, Tag[] tags, GlobalTagReference[] globalTags)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainTagsChanged");

                // Local tags come first and global tag references follow, so subscribers see one
                // combined ITag array in that order. The array is built once per notification, and
                // every handler gets the same instance.
                var allTags = Enumerables.Flatten<ITag>(new IEnumerable<ITag>[] { tags, globalTags }).ToArray();

                // The combined array may be empty when both inputs are empty. Subscribers should
                // treat an empty set as "all tags removed" and not as "no change".
                this.DomainTagsChanged?.Invoke(this, new TagsEventArgs<Address>(domainToken, allTags));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainTagsChanged: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A domain's group was changed
        /// </summary>
        /// <param name="domainToken">The domain token.</param>
        void INetQueryServiceCallback.HandleDomainGroupChanged(Address domainToken)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainGroupChanged");
                // Only the domain token is sent. Subscribers must fetch the new group themselves.
                this.DomainGroupChanged?.Invoke(this, new IdEventArgs<Address>(domainToken));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainGroupChanged: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A domain's Network Status has changed.
        /// </summary>
        /// <param name="domainToken">The domain token.</param>
        /// <param name="networkStatus">The new network status.</param>
        void INetQueryServiceCallback.HandleDomainNetworkStatusChanged(Address domainToken, NetworkStatus networkStatus)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainNetworkStatusChanged");
                // Only the new status is passed on. The callback supplies no earlier value to
                // compare against.
                this.DomainNetworkStatusChanged?.Invoke(this, new NetworkStatusEventArgs<Address>(domainToken, networkStatus));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainNetworkStatusChanged: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A domain's layers were changed.
        /// </summary>
        /// <param name="domainToken">The domain token.</param>
        /// <param name="layers">The layers.</param>
        void INetQueryServiceCallback.HandleDomainLayersChanged(Address domainToken, Layers layers)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainLayersChanged");
                // The layers value is handed to subscribers as received from the server.
                this.DomainLayersChanged?.Invoke(this, new LayersEventArgs<Address>(domainToken, layers));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainLayersChanged: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The aliasing configuration of the domain has changed.
        /// </summary>
        /// <param name="configuration">The new configuration.</param>
        void INetQueryServiceCallback.HandleDomainAliasingConfigurationChanged(AliasingConfiguration configuration)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleDomainAliasingConfigurationChanged");
                // This notification has no domain token and carries the whole new configuration.
                this.DomainAliasingConfigurationChanged?.Invoke(this, new AliasingConfigurationEventArgs(configuration));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleDomainAliasingConfigurationChanged: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A logical device was registered on the server.
        /// </summary>
        /// <param name="logicalDeviceToken">The logical device.</param>
        void INetQueryServiceCallback.HandleLogicalRegistered(Address logicalDeviceToken)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleLogicalRegistered");
                // Logical devices have no "about to be" stage here. Both registration and
                // deregistration are reported as completed facts.
                this.LogicalDeviceRegistered?.Invoke(this, new RegistrationEventArgs<Address>(logicalDeviceToken));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleLogicalRegistered: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A logical device was deregistered from the server.
        /// </summary>
        /// <param name="logicalDeviceToken">The logical device token.</param>
        void INetQueryServiceCallback.HandleLogicalDeregistered(Address logicalDeviceToken)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleLogicalDeregistered");
                // Deregistration reuses RegistrationEventArgs, so the same handler signature
                // serves both directions.
                this.LogicalDeviceDeregistered?.Invoke(this, new RegistrationEventArgs<Address>(logicalDeviceToken));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleLogicalDeregistered: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A global tag was created.
        /// </summary>
        /// <param name="tag">The tag.</param>
        void INetQueryServiceCallback.HandleGlobalTagCreated(GlobalTag tag)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleGlobalTagCreated");
                // Creation and destruction both pass the full GlobalTag, so subscribers can still
                // read the tag's contents after it has been destroyed.
                this.TagCreated?.Invoke(this, new RegistrationEventArgs<GlobalTag>(tag));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleGlobalTagCreated: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// A global tag was destroyed.
        /// </summary>
        /// <param name="tag">The tag.</param>
        void INetQueryServiceCallback.HandleGlobalTagDestroyed(GlobalTag tag)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleGlobalTagDestroyed");
                this.TagDestroyed?.Invoke(this, new RegistrationEventArgs<GlobalTag>(tag));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleGlobalTagDestroyed: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Tags re-ordered
        /// </summary>
        void INetQueryServiceCallback.HandleGlobalTagsReordered()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleGlobalTagsReordered");
                // No data travels with a reorder, so EventArgs.Empty is used. Subscribers must
                // query the current order themselves.
                this.TagsReordered?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleGlobalTagsReordered: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Label Association registererd
        /// </summary>
        /// <param name="labelAssociation">Label Association registered with server.</param>
        void INetQueryServiceCallback.HandleLabelAssociationRegistered(LabelAssociation labelAssociation)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleLabelAssociationRegistered");
                // Registration passes the full association, so subscribers get its state without a
                // further query.
                this.LabelAssociationRegistered?.Invoke(this, new RegistrationEventArgs<LabelAssociation>(labelAssociation));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleLabelAssociationRegistered: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Label Association status changed
        /// </summary>
        /// <param name="labelAssociation">Changed label association.</param>
        void INetQueryServiceCallback.HandleLabelAssociationChanged(LabelAssociation labelAssociation)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleLabelAssociationChanged");
                // A changed association is sent as the full object in a RegistrationEventArgs, the
                // same argument type used when it is registered.
                this.LabelAssociationChanged?.Invoke(this, new RegistrationEventArgs<LabelAssociation>(labelAssociation));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleLabelAssociationChanged: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Label Association deregistered
        /// </summary>
        /// <param name="associationToken">Token for deregistered label association</param>
        void INetQueryServiceCallback.HandleLabelAssociationDeregistered(Address associationToken)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetQueryServiceCallback.HandleLabelAssociationDeregistered");
                // Deregistration passes only the token and not the association object, unlike
                // registration and change.
                this.LabelAssociationDeregistered?.Invoke(this, new RegistrationEventArgs<Address>(associationToken));
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"HandleLabelAssociationDeregistered: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion INetQueryServiceCallback

        #region Events

        #region IDevice

        /// <summary>
        /// An device was registered with the server.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> DomainRegistered;

        /// <summary>
        /// An device is about to be deregistered with the server.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> DomainToBeDeregistered;

        /// <summary>
        /// A device's name has changed.
        /// </summary>
        public event EventHandler<NameChangedEventArgs<Address>> DomainNameChanged;

        /// <summary>
        /// A device's Network Status has changed.
        /// </summary>
        public event EventHandler<NetworkStatusEventArgs<Address>> DomainNetworkStatusChanged;

        /// <summary>
        /// A device's layers changed.
        /// </summary>
        public event EventHandler<LayersEventArgs<Address>> DomainLayersChanged;

        /// <summary>
        /// A device's tags were changed.
        /// </summary>
        public event EventHandler<TagsEventArgs<Address>> DomainTagsChanged;

        /// <summary>
        /// A device's group has changed.
        /// </summary>
        public event EventHandler<IdEventArgs<Address>> DomainGroupChanged;

        /// <summary>
        /// The aliasing configuration of the domain has changed.
        /// </summary>
        public event EventHandler<AliasingConfigurationEventArgs> DomainAliasingConfigurationChanged;

        #endregion IDevice

        #region ILogicalDevice

        /// <summary>
        /// A logical device was registered on the server.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> LogicalDeviceRegistered;

        /// <summary>
        /// A logical device was deregistered from the server.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> LogicalDeviceDeregistered;

        #endregion ILogicalDevice

        #region Tagging

        /// <summary>
        /// A global tag was created.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<GlobalTag>> TagCreated;

        /// <summary>
        /// A global tag was destroyed.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<GlobalTag>> TagDestroyed;

        /// <summary>
        /// Tags re-ordered
        /// </summary>
        public event EventHandler<EventArgs> TagsReordered;

        /// <summary>
        /// Label Association Registered
        /// </summary>
        public event EventHandler<RegistrationEventArgs<LabelAssociation>> LabelAssociationRegistered;

        /// <summary>
        /// Label Association status changed
        /// </summary>
        public event EventHandler<RegistrationEventArgs<LabelAssociation>> LabelAssociationChanged;

        /// <summary>
        /// Label Association deregistered
        /// </summary>
        public event EventHandler<RegistrationEventArgs<Address>> LabelAssociationDeregistered;

        #endregion Tagging

        #endregion Events

        #region Dispose Pattern

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes sure base.Dispose always runs, even if clearing the events
            // throws.
            try
            {
                // Subscriber lists are cleared only on the explicit dispose path. When disposing
                // is false, the delegates and the objects they reference are left alone.
                if (disposing)
                {
                    // release managed resources
                    this.DomainRegistered = null;
                    // Setting each event field to null drops every subscriber at once, so this
                    // object stops holding references to them. Any notification still in flight
                    // then finds a null delegate and raises nothing.
                    this.DomainToBeDeregistered = null;
                    this.DomainNameChanged = null;
                    this.DomainNetworkStatusChanged = null;
                    this.DomainLayersChanged = null;
                    this.DomainTagsChanged = null;
                    this.DomainGroupChanged = null;
                    this.DomainAliasingConfigurationChanged = null;
                    this.LogicalDeviceRegistered = null;
                    this.LogicalDeviceDeregistered = null;
                    this.LabelAssociationRegistered = null;
                    this.LabelAssociationChanged = null;
                    this.LabelAssociationDeregistered = null;
                    this.TagCreated = null;
                    this.TagDestroyed = null;
                    this.TagsReordered = null;
                }
            }
            finally
            {
                // release unmanaged resources
                base.Dispose(disposing);
            }
        }

        #endregion Dispose Pattern

    }
}
