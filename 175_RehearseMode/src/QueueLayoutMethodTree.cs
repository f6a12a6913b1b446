/*
 * Wires recorder objects to recorder IO paths and relays change notifications from the rehearsal
 * environment. QueueLayoutMethodTree gives each GroupScopeMethodTree assigned through OrderToolbar
 * an index. It connects that recorder's path to the recorder IO at the same index, reroutes it
 * when the path changes and pushes rehearse mode to every recorder, all under one lock.
 * TreeNodeOptionsMethodTree and SymbolFactoryMethodTree filter domain registration and
 * displayed-regular changes and queue them in Batcher instances that call back with collected
 * items. GroupListMethodTree keeps one static list of Recorder objects and raises static events on
 * add, removal and renumbering, each followed by a general change event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    sealed class QueueLayoutMethodTree : IDisposable
    {
        /// <summary>
        /// Shared empty array used to reset recorderIndices to an empty map, so the dictionary is
        /// never null.
        /// </summary>
        private static readonly GroupScopeMethodTree[] noRecorders = new GroupScopeMethodTree[0];
        /// <summary>
        /// Maps each item to its zero-based position, for example [a, b] gives {a:0, b:1};
        /// ToDictionary throws on a duplicate key, so an array holding the same recorder twice
        /// fails here.
        /// </summary>
        private static Dictionary<T, int> IndexItems<T>(IEnumerable<T> e) 
        { return e.Select((c, i) => new {s = c, i}).ToDictionary(c => c.s, c => c.i);}
        public QueueLayoutMethodTree(IProvidesRecorderIO recorderIO, IProvidesRehearsalState rehearsalState)
        {
         this.recorderIO = recorderIO;
         this.rehearsalState = rehearsalState;
        }
        /// <summary>
        /// The getter rebuilds the array sorted by stored index, giving back the order that was
        /// set. The setter detaches every current recorder (rehearse mode off, paths disconnected)
        /// before attaching the new array.
        /// </summary>
        public GroupScopeMethodTree[] OrderToolbar
        {
            get { lock (syncRoot)
                return recorderIndices.OrderBy(d => d.Value).Select(d => d.Key).ToArray(); }
            set { lock (syncRoot)
            {
                ThrowIfDisposed(); Detach();
                Attach(value);
            } }
        }
        /// <summary>
        /// A recorder's array position becomes the channel number passed to GetRecorderIO, so order
        /// decides which recorder IO each path connects to. After connecting, the current rehearse
        /// mode from rehearsalState, when present, is applied to all recorders.
        /// </summary>
        private void Attach (GroupScopeMethodTree [] recorders)
        { recorderIndices = IndexItems(recorders);
            foreach (var kvp in recorderIndices)
            { kvp.Key.uriList += OnPathChanged; Connect(kvp.Value, kvp.Key.PathSendReturnComponentPair); }
            var rm = rehearsalState;
            if (rm != null) SetRehearseMode(rm.RehearseModeEngaged);
        }
        /// <summary>
        /// Reverses Attach: rehearse mode is switched off first, while the recorders are still in
        /// the dictionary, then each is unsubscribed and disconnected, and the map is emptied.
        /// </summary>
        private void Detach()
        { if (rehearsalState != null) SetRehearseMode(false);
            foreach (var kvp in recorderIndices)
            { kvp.Key.uriList -= OnPathChanged; Disconnect(kvp.Value, kvp.Key.PathSendReturnComponentPair); }
            recorderIndices = IndexItems(noRecorders); }
        /// <summary>
        /// Applies the given flag as rehearse mode to every attached recorder under the lock;
        /// throws ObjectDisposedException after disposal.
        /// </summary>
        public void DisableDirectory(bool engaged)
        { lock (syncRoot)
        { ThrowIfDisposed(); SetRehearseMode(engaged); } }
        private void SetRehearseMode(bool engaged)
        { var v = engaged ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            foreach (var r in recorderIndices.Keys) r.ListStream(v);
        }
        /// <summary>
        /// A null path or a null recorder IO leaves nothing to connect; otherwise a
        /// BuilderListMethodTree pairing both is created, SelectDockingPane is called and the
        /// builder is disposed.
        /// </summary>
        private void Connect(int index, ActionScopeMethodTree path)
        { if (path == null) return;
            ActionScopeMethodTree pr = GetRecorderIO(index);
            if (pr == null) return;
            using (var builder = new BuilderListMethodTree(pr, path)) builder.SelectDockingPane(); }
        /// <summary>
        /// Mirrors Connect for the same pair but calls AllocateBookmark on the builder.
        /// </summary>
        private void Disconnect(int index, ActionScopeMethodTree path)
        { if (path == null) return;
            ActionScopeMethodTree pr = GetRecorderIO(index);
            if (pr == null) return;
            using (var builder = new BuilderListMethodTree(pr, path)) builder.AllocateBookmark(); }
        /// <summary>
        /// Throws ObjectDisposedException once Dispose has cleared recorderIO; the index is cast to
        /// ushort before the lookup.
        /// </summary>
        private ActionScopeMethodTree GetRecorderIO(int index)
        { var c = recorderIO;
            if (c == null) throw new ObjectDisposedException(typeof(QueueLayoutMethodTree)+" has been disposed");
            return DockingPaneProviderMethodTree.PublishLine(c, (ushort)index); }
        /// <summary>
        /// The disposed check before the lock lets a late event return without waiting. The sender
        /// must be a GroupScopeMethodTree, and a recorder no longer in the map is ignored. The old
        /// path is disconnected before the new one is connected at the same index.
        /// </summary>
        private void OnPathChanged(object sender, VectorTreeMethodTree e)
        { if (disposed) return;
            var d = (GroupScopeMethodTree)sender;
            lock (syncRoot)
            { if (!recorderIndices.TryGetValue(d, out var v)) return;
                Disconnect(v, e.OldPathIO); Connect(v, e.NewPathIO); }
        }
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        { if (disposed) throw new ObjectDisposedException(typeof(QueueLayoutMethodTree).ToString()); }
        public void Dispose() { Dispose(true); }
        /// <summary>
        /// Detach must run before recorderIO is cleared, because Disconnect reaches the recorder IO
        /// through GetRecorderIO; disposed is set last.
        /// </summary>
        private void Dispose(bool disposing)
        { if (disposing) lock (syncRoot) { Detach(); recorderIO = null; rehearsalState = null; disposed = true; } }
        /// <summary>
        /// Volatile because OnPathChanged reads it outside the lock.
        /// </summary>
        private volatile bool disposed;
        private readonly object syncRoot = new object();
        private IProvidesRecorderIO recorderIO;
        private IProvidesRehearsalState rehearsalState;
        private Dictionary<GroupScopeMethodTree, int> recorderIndices = IndexItems(noRecorders);
    }

    sealed class TreeNodeOptionsMethodTree
    {
        public event EventHandler<FileSerializerMethodTree> previousLine;
        /// <summary>
        /// The watched addresses are read once from the specifier. Both registration and
        /// unregistration on the shared domains manager feed one batcher, which hands collected
        /// addresses to ProcessBatch.
        /// </summary>
        public TreeNodeOptionsMethodTree (ISpecifiesRehearsalPaths pathsSpecifier)
        { watchedAddresses = PackageLayoutMethodTree.PublishLine(pathsSpecifier);
            batcher = new Batcher<Address>("DomainsMonitor"
                , RehearsalEnvironment.Trace, ProcessBatch, 1000);
            RehearsalEnvironment.OrderToolbar.DomainRegistered += OnDomainRegistered;
            RehearsalEnvironment.OrderToolbar.DomainUnregistered += OnDomainUnregistered; }

        /// <summary>
        /// An address counts as watched when any watched address EqualsOrNests it; an empty watch
        /// list watches nothing.
        /// </summary>
        private bool IsWatched (Address address)
        { return watchedAddresses.Any(a => a.EqualsOrNests(address)); }

        private void OnDomainRegistered (object sender, RegistrationEventArgs<Address> e)
        { var r = e.Item;
            if (IsWatched(r)) batcher.AddData(r); }

        /// <summary>
        /// Unregistrations go into the same batch as registrations, so a batch event alone does not
        /// say which of the two happened to an address.
        /// </summary>
        private void OnDomainUnregistered (object sender, RegistrationEventArgs<Address> e)
        { var r = e.Item;
            if (IsWatched(r)) batcher.AddData(r); }

        /// <summary>
        /// A null or empty batch is only logged as a warning and raises no event; otherwise its
        /// length is traced and subscribers get the whole array.
        /// </summary>
        private void ProcessBatch (Address [] batch)
        { if (batch == null || batch.Length == 0)
            { RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Warning, 0
                , "ProcessBatchOfRegistrationActivity: null or empty batch");
                return; }
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0
                , "ProcessBatchOfRegistrationActivity: processing batch of {0} registrations/de-registrations"
                , batch.Length);
            RaiseBatchProcessed(new FileSerializerMethodTree(batch)); }

        private void RaiseBatchProcessed (FileSerializerMethodTree e)
        { previousLine?.Invoke(this, e); }

        private readonly Address[] watchedAddresses;
        private readonly Batcher<Address> batcher;
    }

    /// <summary>
    /// Client base whose rehearsal path and assigner members all throw NotSupportedException, so a
    /// derived type must override any of them it needs.
    /// </summary>
    abstract class ContextManagerMethodTree : Client
    {
        protected ContextManagerMethodTree() { }

        public override ISpecifiesRehearsalPaths RehearsalPathsSpecifier => throw new NotSupportedException();
        public override AssignerRegularity GetRegularityFromAddress(Address address)
                 => throw new NotSupportedException();
        public override AssignerControlLocation AssignerControlLocation => throw new NotSupportedException();
        public override AssignerFunctionLocation AssignerFunctionLocation => throw new NotSupportedException();
    }

    sealed partial class SymbolFactoryMethodTree
    {
        /// <summary>
        /// The regularities are copied to an array here, so later additions in the specifier are
        /// not counted. The channel count is computed before subscribing to display changes.
        /// </summary>
        internal SymbolFactoryMethodTree(ISpecifiesRehearsalPaths pathsSpecifier)
        { this.pathsSpecifier = pathsSpecifier;
            regularities = pathsSpecifier.Regularities.ToArray();
            batcher = new Batcher<AssignerRegularity> ("PathMonitor"
                , RehearsalEnvironment.Trace, DisableDirectory, 1000);
            UpdateChannelCount();
            pathsSpecifier.DisplayedRegularsChanged += OnDisplayedRegularsChanged; }

        private IEnumerable<AssignerRegularity> Regularities => regularities;

        private int ChannelCount { get => channelCount; set => channelCount = value; }
        private void UpdateChannelCount() =>
            ChannelCount = Regularities.Aggregate (0, AddRecordChannels);

        /// <summary>
        /// For each displayed regular, a nested address is built from the sub-host address and the
        /// regular number. The first sub-domain whose name contains "Record" is found, and its own
        /// sub-domain count is added. Example: two regulars, one with a Record domain holding 3
        /// sub-domains and one without, give 3.
        /// </summary>
        private int CountRecordChannels (AssignerRegularity regularity)
        { var domainsManager = RehearsalEnvironment.OrderToolbar;
            var subHost = pathsSpecifier.GetSubHostMappedToRegularity (regularity);
            return pathsSpecifier.GetDisplayedRegulars (regularity).Aggregate (0, (count, regular) =>
            { var ia = subHost.Address.CreateNested ((ushort)regular,
                                                    RoutingAssignerArgs.IoStyle.MultiTarget);
                var dad = domainsManager.GetSubDomains (ia, RoutingAssignerArgs.IoStyle.MultiTarget,
                                                           Signals.None).FirstOrDefault (handling =>
                                                                                 handling.Name.Contains ("Record"));
                return dad == null ? count
                                   : count + domainsManager.GetSubDomains (dad.Address, 
                                    RoutingAssignerArgs.IoStyle.MultiTarget, Signals.None).Count();
            }); }

        /// <summary>
        /// The total is recomputed across all regularities, not only the changed one. The count
        /// event fires only when the total differs, while the regularity is always queued to the
        /// batcher.
        /// </summary>
        private void OnDisplayedRegularsChanged (object sender, RegularityEventArgs e)
        { var ed = e.Regularity;
            RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Information
                , 0, "Displayed regulars of {0} have changed.", ed);
            var dc = ChannelCount;
            UpdateChannelCount();
            if (dc != ChannelCount) RaiseChannelCountChanged();
            batcher.AddData (ed); }

        public event EventHandler<RegularitiesEventArgs> cancelDisposed;

        private void RaiseRegularitiesChanged(RegularitiesEventArgs e)
        { cancelDisposed?.Invoke(this, e); }

        public event EventHandler<IntValueEventArgs> queryPosition;

        private void RaiseChannelCountChanged ()
        { queryPosition?.Invoke(this, new IntValueEventArgs(ChannelCount)); }

        /// <summary>
        /// Fold step used by UpdateChannelCount's Aggregate, starting from 0.
        /// </summary>
        private int AddRecordChannels (int total, AssignerRegularity regularity)
                     => total + CountRecordChannels (regularity);

        private readonly ISpecifiesRehearsalPaths pathsSpecifier;
        private readonly AssignerRegularity[] regularities;
        private readonly Batcher<AssignerRegularity> batcher;
        private int channelCount;
    }

    /// <summary>
    /// The recorder list and all events are static, so every instance shares and raises the same
    /// state.
    /// </summary>
    class GroupListMethodTree
    {
        private static readonly List<Recorder> recorders = new List<Recorder>();
        public static event EventHandler<RecorderEventArgs> childWrapper;
        public static event EventHandler<RecorderEventArgs> previousLine;
        public static event EventHandler<RecorderEventArgs> logCollection;
        public static event EventHandler cancelDisposed;
        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while the list changes.
        /// </summary>
        public static Recorder [] AllocateBookmark
        { get { lock (recorders) return recorders.ToArray(); } }
        /// <summary>
        /// Leaves out recorders numbered 0 and sorts the rest by ascending number.
        /// </summary>
        public static Recorder [] DisconnectBitmap
        { get { lock (recorders) return recorders.Where (t => t.RecorderNumber != 0)
                .OrderBy (t => t.RecorderNumber).ToArray(); } }

        /// <summary>
        /// The add and subscription happen under the lock, while the events are raised after it is
        /// released. The added event comes first, then the general change event.
        /// </summary>
        public void OrderToolbar (Recorder recorder)
        { lock (recorders) { recorders.Add (recorder);
            recorder.RecorderNumberChanged += OnRecorderNumberChanged; }
            RaiseRecorderAdded(recorder);
            ListStream(); }

        /// <summary>
        /// Unsubscribes before removing; the removed and change events are raised even if the
        /// recorder was not in the list.
        /// </summary>
        public void CopyConnection (Recorder recorder)
        { lock (recorders) { recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
            recorders.Remove (recorder); }
            RaiseRecorderRemoved(recorder);
            ListStream(); }

        /// <summary>
        /// A number changing to 0 raises the unnumbered event before the general change event; any
        /// other number change raises only the general one.
        /// </summary>
        private void OnRecorderNumberChanged (object sender, IntValueEventArgs e)
        { var r = (Recorder) sender;
            if (r.RecorderNumber == 0) RaiseRecorderUnnumbered (r);
            ListStream(); }

        private void RaiseRecorderAdded (Recorder recorder)
        { childWrapper?.Invoke(this, new RecorderEventArgs(recorder)); }
        private void RaiseRecorderRemoved (Recorder recorder)
        { previousLine?.Invoke (this, new RecorderEventArgs (recorder)); }
        private void RaiseRecorderUnnumbered (Recorder recorder)
        { logCollection?.Invoke (this, new RecorderEventArgs (recorder)); }

        public void ListStream()
        { cancelDisposed?.Invoke(this, EventArgs.Empty); }
    }
}
