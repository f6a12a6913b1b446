/*
 * Tracks device components and their pending state. A registry class holds components by id,
 * composes them once, marks each one's contractual validity whenever the comms contract is agreed,
 * and applies incoming parameter states to them. A synchroniser pushes every unsynchronised
 * component state while a buffering object is told to buffer. A buffer class queues (component,
 * state) pairs, dropping superseded entries, and drains them into Arguments objects. All of these
 * share a disposable base that holds the tracing context; each subclass clears its own state and
 * then calls the base cleanup in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using SolteRen;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Brings every component whose state is not yet synchronised back in line, bracketing the work
    /// with start and stop calls on the buffering object.
    /// </summary>
    internal sealed class ClientAttributeSymbolSite : DeploymentTokenSymbolSite, ISynchronises
    {
        private ILooksUpComponents activeSession;
        private IBuffersTxComponentStates parentLock;

        internal ClientAttributeSymbolSite(ILooksUpComponents activeSession, IBuffersTxComponentStates parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }

        /// <summary>
        /// Filters a fresh snapshot of the lookup's components, and ToArray makes the result fixed,
        /// so later changes to the components don't alter an enumeration already taken.
        /// </summary>
        private IEnumerable<RenraTroDeviceComponent> RemoveProcess
        {
            get { return activeSession.ComponentsById.Values.Where(c => !c.StateIsSynchronised).ToArray(); }
        }

        /// <summary>
        /// True when no component reports an unsynchronised state; each read filters the full
        /// component set again.
        /// </summary>
        public bool IsSynchronised
        {
            get { return !RemoveProcess.Any(); }
        }

        /// <summary>
        /// Returns false and does no buffering when nothing needs work, and true once at least one
        /// component has been told to synchronise.
        /// </summary>
        public bool Synchronise()
        {
            RenraTroDeviceComponent[] unsynchronised = RemoveProcess.ToArray();

            if (unsynchronised.Length == 0)
            {
                return false;
            }

            DisableActivator(unsynchronised);

            return true;
        }

        /// <summary>
        /// StopBuffering sits in a finally block so the buffering object is released even if a
        /// component's SynchroniseState throws partway through the array.
        /// </summary>
        private void DisableActivator(RenraTroDeviceComponent[] activeSession)
        {
            this.HideResource(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", activeSession.Length);

            parentLock.StartBuffering(this);
            try
            {
                foreach (var component in activeSession)
                {
                    component.SynchroniseState();
                }
            }
            finally
            {
                parentLock.StopBuffering(this);
            }
        }

        /// <summary>
        /// Drops both references on dispose, and the base cleanup still runs if this throws.
        /// </summary>
        protected override void UncheckSelection(bool activeSession)
        {
            try
            {
                if (activeSession)
                {
                    this.activeSession = null;
                    parentLock = null;
                }
            }
            finally
            {
                base.UncheckSelection(activeSession);
            }
        }
    }

    /// <summary>
    /// Buffers (component, state) pairs in arrival order, under one lock, until a caller drains
    /// some or all of them into an Arguments object.
    /// </summary>
    internal sealed class PartitionConverterSymbolSite : DeploymentTokenSymbolSite
    {
        /// <summary>
        /// Lock object guarding every read and write of the pair list, including the one done by
        /// the nested cleanup.
        /// </summary>
        private readonly object optionsCache = new object();
        private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> managerCollection = new List<KeyValuePair<RenraTroDeviceComponent, object>>();

        public PartitionConverterSymbolSite()
        {
        }

        /// <summary>
        /// Reports whether any pair is waiting; it does not change the list.
        /// </summary>
        internal bool DisconnectContext()
        {
            lock (optionsCache)
            {
                return managerCollection.Count > 0;
            }
        }

        /// <summary>
        /// Drains the whole buffer: the pairs are converted into one ShadowSetStateNotify argument
        /// and the list is cleared inside the same lock, so no pair can be added between the
        /// conversion and the clear.
        /// </summary>
        internal Arguments DetachReference()
        {
            Arguments result = null;

            lock (optionsCache)
            {
                result = new Arguments(
                    command: Result.ShadowSetStateNotify,
                    key: GroupSettingsSymbolSite.ConnectNode(managerCollection, false));

                HideResource(TraceEventType.Verbose, "Pulling buffered states: {0}.", result);

                managerCollection.Clear();
            }

            return result;
        }

        /// <summary>
        /// Drains at most the given count of the oldest pairs and keeps the rest in order. For
        /// example, with 5 pairs buffered and a count of 2, pairs 1 and 2 go into the result and
        /// pairs 3 to 5 stay; a count of zero or less yields an empty conversion and keeps all, and
        /// a count above 5 takes all.
        /// </summary>
        internal Arguments CopyConfig(int activeSession)
        {
            Arguments result = null;

            lock (optionsCache)
            {
                List<KeyValuePair<RenraTroDeviceComponent, object>> taken = managerCollection.Take(activeSession).ToList();
                List<KeyValuePair<RenraTroDeviceComponent, object>> remaining = managerCollection.Skip(activeSession).ToList();

                result = new Arguments(
                    command: Result.ShadowSetStateNotify,
                    key: GroupSettingsSymbolSite.ConnectNode(taken, false));

                HideResource(TraceEventType.Verbose, "Pulling buffered states: {0}.", result);

                managerCollection.Clear();
                managerCollection.AddRange(remaining);
            }

            return result;
        }

        /// <summary>
        /// Wraps one component and state into a single-pair list so it follows the same replacement
        /// rules as a batch.
        /// </summary>
        internal bool CloneForm(RenraTroDeviceComponent activeSession, object parentLock)
        {
            return ListMemory(new List<KeyValuePair<RenraTroDeviceComponent, object>> { new KeyValuePair<RenraTroDeviceComponent, object>(activeSession, parentLock) });
        }

        /// <summary>
        /// Appends each pair, first removing an earlier entry it supersedes. Only the last buffered
        /// entry on the same channel is examined; it is removed when the new component is validated
        /// by bulk status and both the parameter id and the ownership domain id match. Returns true
        /// whenever it completes.
        /// </summary>
        internal bool ListMemory(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> activeSession)
        {
            PriroraAssert.Assert(activeSession != null);

            lock (optionsCache)
            {
                foreach (KeyValuePair<RenraTroDeviceComponent, object> pair in activeSession)
                {
                    StreamInfoSymbolSite matcher = new StreamInfoSymbolSite();
                    matcher.activeSession = pair.Key;

                    object state = pair.Value;

                    // The lookup matches on channel only, which is why the parameter and ownership
                    // checks follow.
                    int index = managerCollection.FindLastIndex(matcher.SaveStream);

                    if (matcher.activeSession.IsValidatedByBulkStatus && index >= 0)
                    {
                        if (managerCollection[index].Key.Id.ParameterId == matcher.activeSession.Id.ParameterId)
                        {
                            if (managerCollection[index].Key.Id.OwnershipDomainId == matcher.activeSession.Id.OwnershipDomainId)
                            {
                                HideResource(TraceEventType.Verbose, "Removing previously Buffered State for {0}.", matcher.activeSession);
                                managerCollection.RemoveAt(index);
                            }
                        }
                    }

                    managerCollection.Add(pair);
                    HideResource(TraceEventType.Verbose, "Buffered {0} for {1}.", state, matcher.activeSession);
                }
            }

            // Raised after the lock is released, so handlers can call back into this buffer, for
            // example to drain it, without running while the lock is held.
            SelectMemory();

            return true;
        }

        /// <summary>
        /// Raised once per ListMemory call, however many pairs were in the batch.
        /// </summary>
        public event EventHandler valuesPosition;
        private void SelectMemory()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call can't cause a null reference.
            EventHandler handler = valuesPosition;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Empties the buffer under the same lock used by the adders and drainers, then runs the
        /// base cleanup.
        /// </summary>
        protected override void UncheckSelection(bool activeSession)
        {
            try
            {
                if (activeSession)
                {
                    lock (optionsCache)
                    {
                        managerCollection.Clear();
                    }
                }
            }
            finally
            {
                base.UncheckSelection(activeSession);
            }
        }

        /// <summary>
        /// Carries the new pair's component into the FindLastIndex predicate.
        /// </summary>
        private sealed class StreamInfoSymbolSite
        {
            public RenraTroDeviceComponent activeSession;

            public StreamInfoSymbolSite()
            {
            }

            /// <summary>
            /// Matches a buffered pair when its component's id has the same channel as the captured
            /// component's id.
            /// </summary>
            internal bool SaveStream(KeyValuePair<RenraTroDeviceComponent, object> activeSession)
            {
                return (activeSession.Key.Id.Channel == this.activeSession.Id.Channel);
            }
        }
    }

    /// <summary>
    /// Base for types that report IsBuffering; every explicit buffering command here throws
    /// NotSupportedException, so a subclass can be read for its status but not driven through this
    /// interface.
    /// </summary>
    internal abstract class DeploymentListSymbolSite : IBuffersTxComponentStates
    {
        public abstract bool IsBuffering { get; }

        bool IBuffersTxComponentStates.StartBuffering(object activeSession)
        {
            throw new NotSupportedException();
        }

        bool IBuffersTxComponentStates.StopBuffering(object activeSession)
        {
            throw new NotSupportedException();
        }

        void IBuffersTxComponentStates.SetAutoValidateDevice(bool activeSession)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Base for types that expose contract version and composition status only; the component
    /// lookups declared by the interface throw NotSupportedException.
    /// </summary>
    internal abstract class ActivityTableSymbolSite : ILooksUpComponents
    {
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId activeSession)
        {
            throw new NotSupportedException();
        }

        public abstract Version? ValidatedDeviceContractVersion { get; }
        public abstract bool IsComposed { get; }
    }

    /// <summary>
    /// Base whose device lookups all throw NotSupportedException, leaving subclasses to hold other
    /// state.
    /// </summary>
    internal abstract class ProjectDesignerSymbolSite : ILooksUpDevices
    {
        RenraTroDevice[] ILooksUpDevices.AllDevices
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId activeSession)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shared disposable base holding the tracing context; Dispose routes to
    /// UncheckSelection(true), which subclasses override, cleaning their own state first and
    /// calling this version from a finally block.
    /// </summary>
    internal abstract class DeploymentTokenSymbolSite : IDisposable
    {
        private DeploymentTreeSymbolSite firstPath;

        protected DeploymentTokenSymbolSite()
        {
        }

        protected internal DeploymentTreeSymbolSite TracingContext
        {
            get { return firstPath; }
            internal set { firstPath = value; }
        }

        /// <summary>
        /// Label used as the trace message prefix; after dispose clears the context it reads
        /// "DISPOSED".
        /// </summary>
        protected string AttachControl
        {
            get
            {
                DeploymentTreeSymbolSite context = TracingContext;
                if (context == null)
                {
                    return "DISPOSED";
                }

                return context.FindDockingPane;
            }
        }

        /// <summary>
        /// Writes a trace event only while a context with a trace source is set; otherwise the
        /// message is dropped silently.
        /// </summary>
        protected void HideResource(TraceEventType activeSession, string parentLock, params object[] optionsCache)
        {
            TraceSource traceSource = TracingContext?.ChangeBuilder;

            if (traceSource == null)
            {
                return;
            }

            // Braces in the prefix are doubled so TraceEvent's formatting treats them as literal
            // text; only the caller's message supplies {0}-style placeholders for the arguments.
            traceSource.TraceEvent(activeSession, 0, AttachControl.Replace("{", "{{").Replace("}", "}}") + " " + parentLock, optionsCache);
        }

        public void Dispose()
        {
            UncheckSelection(true);
        }

        protected virtual void UncheckSelection(bool activeSession)
        {
            if (activeSession)
            {
                TracingContext = null;
            }
        }
    }

    /// <summary>
    /// Registry of composed components. It applies the agreed comms contract to them and routes
    /// received parameter states to the matching component.
    /// </summary>
    internal sealed class WindowManagerSymbolSite : DeploymentTokenSymbolSite, ILooksUpComponents
    {
        private GroupContextSymbolSite rootCategory;
        private INegotiatesCommsContract nameCount;
        private Version? logCache;
        /// <summary>
        /// Component map; it doubles as the lock for every access, and a non-empty map marks
        /// composition as done.
        /// </summary>
        private readonly Dictionary<ComponentId, RenraTroDeviceComponent> timerDisposed = new Dictionary<ComponentId, RenraTroDeviceComponent>();

        public WindowManagerSymbolSite(GroupContextSymbolSite activeSession, INegotiatesCommsContract parentLock)
        {
            PriroraAssert.Assert(activeSession != null);
            PriroraAssert.Assert(parentLock != null);

            rootCategory = activeSession;
            nameCount = parentLock;
            // Re-evaluates contractual validity each time the agreement status changes; the
            // handler is removed again in UncheckSelection.
            nameCount.AgreementStatusChanged += CleanServer;
        }

        public bool IsComposed
        {
            get
            {
                lock (timerDisposed)
                {
                    return timerDisposed.Count > 0;
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while components are
        /// added or cleared.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                lock (timerDisposed)
                {
                    return new Dictionary<ComponentId, RenraTroDeviceComponent>(timerDisposed);
                }
            }
        }

        public Version? ValidatedDeviceContractVersion
        {
            get { return logCache; }
            private set { logCache = value; }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing, which CleanDisk relies on to skip
        /// states for unknown components.
        /// </summary>
        public RenraTroDeviceComponent GetComponent(ComponentId componentId)
        {
            lock (timerDisposed)
            {
                return timerDisposed.TryGetValueOrDefault(componentId, null);
            }
        }

        /// <summary>
        /// Composes the components once: each is stored, given the group context, and then checked
        /// against the current contract. An empty input leaves IsComposed false, so the call can be
        /// made again.
        /// </summary>
        public void ReduceDatabase(Dictionary<ComponentId, RenraTroDeviceComponent> activeSession)
        {
            PriroraAssert.Assert(activeSession != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(activeSession, kvp => kvp.Value != null));

            if (IsComposed)
            {
                throw new InvalidOperationException("Composition has already taken place.");
            }

            lock (timerDisposed)
            {
                foreach (KeyValuePair<ComponentId, RenraTroDeviceComponent> kvp in activeSession)
                {
                    RenraTroDeviceComponent component = kvp.Value;

                    timerDisposed[kvp.Key] = component;

                    component.ReduceDatabase(rootCategory);
                }

                // Called while holding the map lock; Monitor locks are re-entrant, so
                // DetachControl taking the same lock on this thread does not block.
                DetachControl();
            }
        }

        /// <summary>
        /// Disposes every component before clearing the map, so no component is left undisposed
        /// after the registry lets go of it.
        /// </summary>
        private void PrintToolbox()
        {
            lock (timerDisposed)
            {
                foreach (RenraTroDeviceComponent timerDispose in timerDisposed.Values)
                {
                    timerDispose.Dispose();
                }

                timerDisposed.Clear();
            }
        }

        /// <summary>
        /// Does nothing until the contract is agreed. Once it is, it records the contract's device
        /// version and sets each component's IsContractuallyValid from that version.
        /// </summary>
        private void DetachControl()
        {
            BitmapInfoSymbolSite contractCheck = new BitmapInfoSymbolSite();

            if (nameCount.AgreementStatus != AgreementStatus.Agreed)
            {
                return;
            }

            contractCheck.activeSession = nameCount.Contract;
            PriroraAssert.Assert(contractCheck.activeSession != null);

            ValidatedDeviceContractVersion = contractCheck.activeSession.DeviceContractVersion;

            lock (timerDisposed)
            {
                // GroupBy splits the components into at most a true group and a false group, and
                // each member gets its group's key.
                foreach (var group in timerDisposed.Values.GroupBy(contractCheck.ChangeMemory))
                {
                    bool isValid = group.Key;
                    foreach (RenraTroDeviceComponent component in group)
                    {
                        component.IsContractuallyValid = isValid;
                    }
                }
            }
        }

        /// <summary>
        /// Applies received parameter states to their components. Entries whose id has no
        /// registered component are skipped.
        /// </summary>
        public void CleanDisk(ParameterStateCollection[] activeSession, bool parentLock)
        {
            PriroraAssert.Assert(activeSession != null);

            List<KeyValuePair<RenraTroDeviceComponent, ParameterData>> comp_values =
                GroupSettingsSymbolSite
                    .ChangeMemory(activeSession)
                    .Select(CheckWindow).ToList();

            // Each component is tagged with the applying thread before any state is applied, and
            // the tag is cleared after its own update.
            int currentThreadId = Thread.CurrentThread.ManagedThreadId;

            foreach (RenraTroDeviceComponent component in comp_values.Select(c => c.Key).WhereNotNull())
            {
                component.SetReceivedStateDependencyThread(currentThreadId);
            }

            try
            {
                foreach (KeyValuePair<RenraTroDeviceComponent, ParameterData> c in comp_values)
                {
                    var component = c.Key;
                    if (component == null)
                    {
                        continue;
                    }

                    component.DetachControl(c.Value, parentLock);
                    component.SetReceivedStateDependencyThread(null);
                }
            }
            finally
            {
                foreach (RenraTroDeviceComponent component in comp_values.Select(c => c.Key).WhereNotNull())
                {
                    component.SetReceivedStateDependencyThread(null);
                }
            }
        }

        private void CleanServer(object activeSession, EventArgs parentLock)
        {
            DetachControl();
        }

        /// <summary>
        /// Disposes and drops the components, then detaches from the contract negotiator before
        /// dropping it, so later status changes no longer reach this object.
        /// </summary>
        protected override void UncheckSelection(bool activeSession)
        {
            try
            {
                if (activeSession)
                {
                    PrintToolbox();

                    rootCategory = null;

                    if (nameCount != null)
                    {
                        nameCount.AgreementStatusChanged -= CleanServer;
                    }
                    nameCount = null;
                }
            }
            finally
            {
                base.UncheckSelection(activeSession);
            }
        }

        /// <summary>
        /// Swaps the id for the registered component, which is null when the id is unknown.
        /// </summary>
        private KeyValuePair<RenraTroDeviceComponent, ParameterData> CheckWindow(KeyValuePair<ComponentId, ParameterData> activeSession)
        {
            return new KeyValuePair<RenraTroDeviceComponent, ParameterData>(GetComponent(activeSession.Key), activeSession.Value);
        }

        /// <summary>
        /// Carries the agreed contract into the GroupBy key selector.
        /// </summary>
        private sealed class BitmapInfoSymbolSite
        {
            public CommsContract activeSession;

            public BitmapInfoSymbolSite()
            {
            }

            /// <summary>
            /// A component counts as valid when its action history resolves the contract's version
            /// to true; a null resolution is also treated as valid.
            /// </summary>
            internal bool ChangeMemory(RenraTroDeviceComponent activeSession)
            {
                return activeSession.VersionedActionHistory.ResolveVersion(this.activeSession.DeviceContractVersion) ?? true;
            }
        }
    }
}
