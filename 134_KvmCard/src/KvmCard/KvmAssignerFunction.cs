/*
 * Keeps a process-wide registry of KVM card proxies keyed by serial and builds new ones as card
 * lists arrive. SelectPartition must run first: it creates the input assigner function, whose
 * Input hands each value to FreeComponent, and it creates the output function that FreeComponent
 * uses to report new proxies. FreeComponent adds a physical proxy for each unseen serial, raises
 * nameLengthAndsyncObjectCache once per new proxy and sends their serials to displays. When the
 * process is not on a console, a virtual proxy is also registered at startup. Each proxy wraps a
 * ContextManagerServerLayout built from an input and output pair chosen by the proxy's type.
 */
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using System;

namespace KvmCard
{
    /// <summary>
    /// Base for card proxies; the serial set at construction is the key under which
    /// PathSetServerLayout stores the proxy, and it cannot change afterward.
    /// </summary>
    public abstract class TemplateTokenServerLayout 
    {
        public abstract void DeployIcon(StoreTableServerLayout store, SubHost host);
        public abstract void PrintStub();
        public string Serial { get; private set; }
        protected TemplateTokenServerLayout(string serial)
        {
            Serial = serial;
        }       
    }

    public 
        class PathSetServerLayout: Singleton<PathSetServerLayout>
    {
        /// <summary>
        /// Raised once for each proxy FreeComponent creates, after the registry lock is released,
        /// with the singleton instance as sender.
        /// </summary>
        public event EventHandler<BuilderServerLayout> nameLengthAndsyncObjectCache;
        public IEnumerable<TemplateTokenServerLayout> ReplaceDeployment
        {
            get
            {
                lock (syncRoot)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while other
                    // threads add proxies.
                    return new List<TemplateTokenServerLayout>(proxies.Values);
                }
            }
        }
        public void SelectPartition()
        {
            // The instance is not kept here; its Input override routes incoming card lists to
            // FreeComponent.
            new RegistryStackServerLayout();
            proxyInformationFunction = new DeviceInfoServerLayout();
            // A virtual proxy is created only outside a console, unless PretendOnAConsole is set.
            // Call this once in that case, since a second Dictionary.Add with the same serial
            // throws.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                FormOptionsServerLayout virtualProxy = new FormOptionsServerLayout("ffff");
                lock (syncRoot) { proxies.Add(virtualProxy.Serial, virtualProxy); }
            }
        }
        public void ExitFunction()
        {
            // Calls PrintStub on every registered proxy while holding the lock, so no proxy can be
            // added mid-loop.
            lock (syncRoot) { foreach (TemplateTokenServerLayout proxy in proxies.Values) { proxy.PrintStub(); } }
        }
        /// <summary>
        /// Null until SelectPartition runs; FreeComponent dereferences it whenever at least one
        /// proxy is created.
        /// </summary>
        private DeviceInfoServerLayout proxyInformationFunction;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keyed by serial and guarded by syncRoot in every access shown.
        /// </summary>
        private readonly Dictionary<string, TemplateTokenServerLayout> proxies = new Dictionary<string, TemplateTokenServerLayout>();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("KvmCardProxyManager", true);
        internal void FreeComponent(ValueEventArgs value)
        {
            // Any value other than a card list is ignored.
            KvmCardListValueEventArgs cardList = value as KvmCardListValueEventArgs; if ( cardList == null ) { return; }
            trace.TraceInformation("Received input from client KVM information control.");
            List<TemplateTokenServerLayout> created = new List<TemplateTokenServerLayout>(cardList.KvmCardList.Count);
            // Serials already present are skipped, including a serial repeated within the same
            // list: for cards A, B, A, only A and B get proxies. The lookup and the insert share
            // one lock, so two concurrent lists cannot both create a proxy for one serial.
            lock (syncRoot) { foreach (KvmCardValueEventArgs card in cardList.KvmCardList) { if (!proxies.ContainsKey(card.Serial)) { DriveScopeServerLayout proxy = new DriveScopeServerLayout(card.Serial); proxies.Add(proxy.Serial, proxy); created.Add(proxy); trace.TraceInformation("Created new KVM proxy {0}.", proxy.Serial); } } }
            if ( created.Any() )
            {
                // Copying the delegate first means a subscriber that unsubscribes between the null
                // check and the call cannot cause a null invocation.
                EventHandler<BuilderServerLayout> handler = nameLengthAndsyncObjectCache;
                if ( handler != null )
                {
                    foreach ( TemplateTokenServerLayout proxy in created ) { handler(Instance, new BuilderServerLayout(proxy)); }
                }
                // Only the serials of proxies created by this call are reported, not the full
                // registry.
                KvmCardProxyListValueEventArgs proxyList = new KvmCardProxyListValueEventArgs { KvmCardList = new List<KvmCardProxyValueEventArgs>() };
                foreach ( TemplateTokenServerLayout proxy in created ) { proxyList.KvmCardList.Add(new KvmCardProxyValueEventArgs { Serial = proxy.Serial }); }
                proxyInformationFunction.SendToDisplays(proxyList);
            }
        }
        
    }

    /// <summary>
    /// Event data for nameLengthAndsyncObjectCache, carrying the newly created proxy.
    /// </summary>
    public 

        class BuilderServerLayout { public TemplateTokenServerLayout KvmCardProxy { get; private set; }
        public BuilderServerLayout(TemplateTokenServerLayout proxy) { KvmCardProxy = proxy;  }  }

    class RegistryStackServerLayout : AssignerFunction
    {
        public RegistryStackServerLayout() : base("Kvm Card Information", global::PRIRORA.NetworkTypes.AssignerRegularity.Rare, AssignerRegularityHelper.Min(global::PRIRORA.NetworkTypes.AssignerRegularity.Rare), 0, global::PRIRORA.NetworkTypes.DisplayAs.AsInteger, null, global::PRIRORA.NetworkTypes.InputValidity.MustNot, global::PRIRORA.NetworkTypes.OutputValidity.MustNot, global::PRIRORA.NetworkTypes.DisplayUnits.Unitless, global::PRIRORA.NetworkTypes.LedColourType.Off, true) { }
        /// <summary>
        /// Every value is passed to the singleton, which filters it by type.
        /// </summary>
        protected override void Input(ValueEventArgs e) { PathSetServerLayout.Instance.FreeComponent(e); }
    }
    /// <summary>
    /// Output channel for the proxy lists FreeComponent sends; values received through Input are
    /// ignored.
    /// </summary>
    class DeviceInfoServerLayout : AssignerFunction
    {
        public DeviceInfoServerLayout() : base("Kvm Card Proxy Information", global::PRIRORA.NetworkTypes.AssignerRegularity.Rare, AssignerRegularityHelper.Min(global::PRIRORA.NetworkTypes.AssignerRegularity.Rare), 0, global::PRIRORA.NetworkTypes.DisplayAs.HexadecimalString, null, global::PRIRORA.NetworkTypes.InputValidity.May, global::PRIRORA.NetworkTypes.OutputValidity.MustNot, global::PRIRORA.NetworkTypes.DisplayUnits.Unitless, global::PRIRORA.NetworkTypes.LedColourType.Off, true) { }
        protected override void Input(ValueEventArgs e) { }
    }


    /// <summary>
    /// Input side of the virtual proxy, paired with ControlProviderServerLayout in
    /// FormOptionsServerLayout.
    /// </summary>
    sealed class ResourceContextServerLayout : DiskInfo
    {
        public override int Index { get { return 1; } }
        private readonly SeverityTraceSource trace;
        public ResourceContextServerLayout(SeverityTraceSource trace) : base(12) { this.trace = trace; }
    }
    /// <summary>
    /// Output side of the virtual proxy; OrderXmlFile is overridden to do nothing.
    /// </summary>
    sealed class ControlProviderServerLayout : CommandToken
    {
        public override int Index { get { return 1; } }
        private readonly SeverityTraceSource trace;
        public ControlProviderServerLayout(SeverityTraceSource trace) : base(12) { this.trace = trace; }
        protected override void OrderXmlFile() { }
    }
    /// <summary>
    /// Physical proxy that FreeComponent creates for each new card serial; its trace source is
    /// shared by all instances.
    /// </summary>
    class DriveScopeServerLayout : TemplateTokenServerLayout
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PhysicalKvmCardProxy", true);
        private readonly ContextManagerServerLayout activeManager;
        public override void DeployIcon(StoreTableServerLayout store, SubHost host)
        {
            activeManager.DeployIcon(store, host);
        }
        /// <summary>
        /// Both PrintStub and DeployIcon delegate to the ContextManagerServerLayout built in the
        /// constructor.
        /// </summary>
        public override void PrintStub()
        {
            activeManager.SearchPartition.DeployStore();
        }
        public DriveScopeServerLayout(string serial) : base(serial)
        {            
            ActivatorResolverServerLayout input = new ActivatorResolverServerLayout(trace);
            QueueProviderServerLayout output = new QueueProviderServerLayout(trace);
            // Input and output receive the same trace source, so both log under one name.
            activeManager = new ContextManagerServerLayout(input, output);
        }
    }

    /// <summary>
    /// Virtual proxy created by SelectPartition. It mirrors DriveScopeServerLayout but pairs a
    /// DiskInfo input with a CommandToken output.
    /// </summary>
    class FormOptionsServerLayout : TemplateTokenServerLayout
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("VirtualKvmCardProxy", true);
        private readonly ContextManagerServerLayout activeManager;
        public override void DeployIcon(StoreTableServerLayout store, SubHost host)
        {
            activeManager.DeployIcon(store, host);
        }
        public override void PrintStub()
        {
            activeManager.SearchPartition.DeployStore();
        }
        public FormOptionsServerLayout(string serial) : base(serial)
        {            
            ResourceContextServerLayout input = new ResourceContextServerLayout(trace);
            ControlProviderServerLayout output = new ControlProviderServerLayout(trace);
            activeManager = new ContextManagerServerLayout(input, output);
        }
    }
}
