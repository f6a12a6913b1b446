/*
 * Keeps one registry of KVM card proxies keyed by serial, guarded by a single lock. Initialise
 * creates both assigner functions and, when the process is off a console, adds a virtual proxy.
 * Card-list input then adds a physical proxy for each unseen serial. After leaving the lock, it
 * raises KvmCardProxyCreated once per new proxy and sends their serials to displays in one batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using KvmCard;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.KvmCard
{
    public class KvmCardProxyManager : Singleton<KvmCardProxyManager>
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("KvmCardProxyManager", true);

        /// <summary>
        /// An existing serial is never replaced, so the first proxy added for a serial stays.
        /// </summary>
        private readonly Dictionary<string, KvmCardProxy> _proxies = new Dictionary<string, KvmCardProxy>();

        private readonly object _syncRoot = new object();

        /// <summary>
        /// Set in Initialise and used only when sending newly created proxies to displays.
        /// </summary>
        private KvmCardProxyInformationFunction _proxyInformationFunction;

        public KvmCardProxyManager()
        {
        }

        public event EventHandler<KvmCardProxyEventArgs> KvmCardProxyCreated;

        public IEnumerable<KvmCardProxy> KvmCardProxies
        {
            get
            {
                lock (_syncRoot)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while input
                    // adds proxies.
                    return new List<KvmCardProxy>(_proxies.Values);
                }
            }
        }

        public void Initialise()
        {
            // No reference is kept; its Input override reaches this manager through Instance.
            new KvmCardInformationFunction();
            _proxyInformationFunction = new KvmCardProxyInformationFunction();

            // add a virtual KVM card proxy for testing if we are not running on a console.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                // Because this key is then present, a physical card later reporting serial ffff
                // would be skipped by the ContainsKey check.
                VirtualKvmCardProxy virtualProxy = new VirtualKvmCardProxy("ffff");
                lock (_syncRoot)
                {
                    _proxies.Add(virtualProxy.Serial, virtualProxy);
                }
            }
        }

        public void ClearAllGpos()
        {
            lock (_syncRoot)
            {
                // The lock is held for the whole loop, so no proxy can be added while outputs are
                // being cleared.
                foreach (KvmCardProxy proxy in _proxies.Values)
                {
                    proxy.ClearAllGpos();
                }
            }
        }

        internal void OnKvmCardInformationInput(ValueEventArgs e)
        {
            KvmCardListValueEventArgs args = e as KvmCardListValueEventArgs;
            if (args == null)
            {
                return;
            }

            Trace.TraceInformation("Received input from client KVM information control.");

            // Holds only proxies created in this call: for an input of serials A and B where A is
            // already registered, it ends up holding just B.
            List<KvmCardProxy> createdCardList = new List<KvmCardProxy>(args.KvmCardList.Count);
            lock (_syncRoot)
            {
                foreach (KvmCardValueEventArgs card in args.KvmCardList)
                {
                    // A serial repeated within one list is also created only once, because the
                    // first occurrence is added before the next one is checked.
                    if (!_proxies.ContainsKey(card.Serial))
                    {
                        PhysicalKvmCardProxy newProxy = new PhysicalKvmCardProxy(card.Serial);
                        _proxies.Add(newProxy.Serial, newProxy);
                        createdCardList.Add(newProxy);
                        Trace.TraceInformation("Created new KVM proxy {0}.", newProxy.Serial);
                    }
                }
            }
            // Nothing is raised or sent when every serial was already known, and the steps below
            // run after the lock is released.
            if (createdCardList.Any())
            {
                // Copying the delegate first means an unsubscribe between the null check and the
                // calls cannot make it null.
                EventHandler<KvmCardProxyEventArgs> handlers = KvmCardProxyCreated;
                if (handlers != null)
                {
                    foreach (KvmCardProxy proxy in createdCardList)
                    {
                        handlers(Instance, new KvmCardProxyEventArgs(proxy));
                    }
                }
                KvmCardProxyListValueEventArgs eventArgs = new KvmCardProxyListValueEventArgs();
                eventArgs.KvmCardList = new List<KvmCardProxyValueEventArgs>();
                foreach (KvmCardProxy proxy in createdCardList)
                {
                    // Each new serial is sent with 0 as its second value.
                    eventArgs.KvmCardList.Add(new KvmCardProxyValueEventArgs(proxy.Serial, 0));
                }
                _proxyInformationFunction.SendToDisplays(eventArgs);
            }
        }
    }
}
