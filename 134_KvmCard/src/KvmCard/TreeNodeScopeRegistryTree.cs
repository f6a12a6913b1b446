/*
 * Keeps a singleton, lock-guarded registry of KVM card proxies keyed by serial. Startup creates
 * two assigner functions: one receives card lists from the client and routes them here, the other
 * sends new proxy serials to displays. Off a console, startup also adds a virtual proxy. Each
 * unknown serial in a client list becomes a physical proxy, raises the added event and is reported
 * outward. Startup has to run before any list arrives, because the outgoing function is set only
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

/// <summary>
/// This class manages the KVM cards
/// </summary>

namespace KvmCard
{
    /// <summary>
    /// Callers reach it through Singleton&lt;TreeNodeScopeRegistryTree&gt;.Instance, which is also
    /// the sender passed to event handlers.
    /// </summary>
    public class TreeNodeScopeRegistryTree : Singleton<TreeNodeScopeRegistryTree>
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("KvmCardProxyManager", true);

        /// <summary>
        /// Null until JoinTreeNodeAndTestStream runs; it carries new proxy serials out to displays.
        /// </summary>
        private FormQueueRegistryTree proxyInformationFunction;
        /// <summary>
        /// Guards proxies across startup, shutdown, the property getter and incoming client lists.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// The ContainsKey check stops client lists from adding a serial twice; Add alone would
        /// throw on a duplicate.
        /// </summary>
        private readonly Dictionary<string, DialogListRegistryTree> proxies = new Dictionary<string, DialogListRegistryTree>();

        public TreeNodeScopeRegistryTree()
        {
        }

        /// <summary>
        /// Occurs when a new KVM proxy is added to the collection
        /// </summary>
        public event EventHandler<ServerTypeRegistryTree> cancelInstanceAndcancelInitialized;

        /// <summary>
        /// Gets the list of KVM proxies
        /// </summary>
        public IEnumerable<DialogListRegistryTree> RemovePartitionAndTestStream
        {
            get
            {
                // Copying under the lock gives callers a snapshot that later additions do not
                // change.
                lock (syncRoot)
                {
                    // Return a copy to avoid the possibility of external corruption via this reference
                    return new List<DialogListRegistryTree>(proxies.Values);
                }
            }
        }

        public void JoinTreeNodeAndTestStream()
        {
            // The result is not stored; its Input override is what forwards client card lists to
            // FindTreeNodeAndTestStream.
            new NodeSettingsRegistryTree();

            proxyInformationFunction = new FormQueueRegistryTree();

            //Create a virtual KVM proxy for software debugging when not running on a console.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                // Once ffff is registered, a client list that names ffff is treated as already
                // known and gets no physical proxy.
                var proxy = new SymbolSerializerRegistryTree("ffff");

                lock (syncRoot)
                {
                    // Running startup twice off a console would throw here, since the ffff key is
                    // already present.
                    proxies.Add(proxy.Serial, proxy);
                }
            }

        }

        /// <summary>
        /// Unregisters every proxy but leaves it in the dictionary, so the property still lists it
        /// afterwards.
        /// </summary>
        public void DeleteSolutionAndTestStream()
        {
            lock (syncRoot)
            {
                foreach (DialogListRegistryTree card in proxies.Values)
                {
                    card.UnregisterEditor();
                }
            }
        }
        
        // This handles a list from the client
        internal void FindTreeNodeAndTestStream(ValueEventArgs value)
        {
            // Any other argument type is ignored without logging.
            KvmCardListValueEventArgs e = value as KvmCardListValueEventArgs;

            if (e == null)
            {
                return;
            }
            traceSource.TraceInformation("Received input from client KVM information control.");

            // The capacity is the incoming count, which is the most new proxies one list can add.
            List<DialogListRegistryTree> list = new List<DialogListRegistryTree>(e.KvmCardList.Count);

            lock (syncRoot)
            {
                // For example, with ffff, A and B registered, a list of A, C, C adds only one C;
                // the second C is already found by ContainsKey.
                foreach (KvmCardValueEventArgs args in e.KvmCardList)
                {
                    if (!proxies.ContainsKey(args.Serial))
                    {
                        FileScopeRegistryTree file = new FileScopeRegistryTree(args.Serial);

                        proxies.Add(file.Serial, file);
                        list.Add(file);
                        traceSource.TraceInformation("Created new KVM proxy {0}.", file.Serial);
                    }
                }
            }

            // Events and the display update run outside the lock, and only when something was
            // added, so a list of known serials produces no output.
            if (list.Any())
            {
                // Taking a local copy keeps the null check and the calls on the same subscriber
                // list.
                EventHandler<ServerTypeRegistryTree> handler = cancelInstanceAndcancelInitialized;
                // Each handler is called once for each new proxy.
                if (handler != null)
                    foreach (var proxy in list)
                        handler(Singleton<TreeNodeScopeRegistryTree>.Instance, new ServerTypeRegistryTree(proxy));

                // All new serials go to displays together in one message.
                var node = new KvmCardProxyListValueEventArgs { KvmCardList = new List<KvmCardProxyValueEventArgs>() };
                foreach (var proxy in list)
                    node.KvmCardList.Add(new KvmCardProxyValueEventArgs { Serial = proxy.Serial });
                proxyInformationFunction.SendToDisplays(node);
            }
        }
    }

    /// <summary>
    /// Event payload that carries the proxy just added.
    /// </summary>
    public class ServerTypeRegistryTree
    {
        public ServerTypeRegistryTree(DialogListRegistryTree proxy)
        {
            KvmCardProxy = proxy;
        }

        public DialogListRegistryTree KvmCardProxy { get; private set; }
    }

    /// <summary>
    /// Read-write text function whose input is the client's card list.
    /// </summary>
    internal class NodeSettingsRegistryTree : AssignerFunction
    {
        public NodeSettingsRegistryTree()
            : base("Kvm Card Information", AssignerRegularity.Manual, AssignerRegularityHelper.Min(AssignerRegularity.Manual), 0, DisplayAs.ReadWriteTextbox, null,
                InputValidity.Any, OutputValidity.Any, DisplayUnits.Ascii, LedColourType.GreenOnGreenPipes, true)
        {
        }
        /// <summary>
        /// Passes the raw value on; the manager drops it unless it is a KvmCardListValueEventArgs.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            Singleton<TreeNodeScopeRegistryTree>.Instance.FindTreeNodeAndTestStream(e);
        }
    }

    /// <summary>
    /// Read-only combo list function with InputValidity.None, used only to send proxy serials out.
    /// </summary>
    internal class FormQueueRegistryTree : AssignerFunction
    {
        public FormQueueRegistryTree()
            : base("Kvm Card Proxy Information", AssignerRegularity.Manual, AssignerRegularityHelper.Min(AssignerRegularity.Manual), 0, DisplayAs.ReadOnlyComboListbox, null,
                InputValidity.None, OutputValidity.Any, DisplayUnits.Ascii, LedColourType.GreenOnGreenPipes, true)
        {
        }
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
