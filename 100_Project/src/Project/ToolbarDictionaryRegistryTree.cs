/*
 * An in-process client that delivers each request by calling ExecuteWorkRequest on a callback
 * object it holds directly. It counts as connected whenever that callback is non-null.
 */
using System;
using System.Threading;
using PRIRORA.ProjectLib;

namespace Project
{
    /// <summary>
    /// ProxyClient flows to local machine ProxyManager directly.
    /// </summary>
    class ToolbarDictionaryRegistryTree : DeviceEventArgsRegistryTree
    {
        private readonly IProjectServiceCallback _mmrts;
        public override bool LoadControl
        {
            get { return _mmrts != null; }
        }

        public ToolbarDictionaryRegistryTree(ProxyClientDetails details, Guid deviceId,
            IProjectServiceCallback mmrts, ThreadPriority priority)
            : base(details, deviceId)
        {
            _mmrts = mmrts; 
            // Each public construction creates its own request channel, running at the given
            // thread priority.
            TxRx = new PageInvokerRegistryTree("Local ProxyClient requests", priority);
        }

        /// <summary>
        /// Used only by QuoteOptions, so that a copy shares the original's request channel cr.
        /// </summary>
        private ToolbarDictionaryRegistryTree(ProxyClientDetails details, Guid deviceId,
            IProjectServiceCallback mmrts, PageInvokerRegistryTree cr)
            : base (details, deviceId)
        {
            _mmrts = mmrts;
            TxRx = cr;
        }

        protected override void NavigateSolution(ClientWorkRequest request)
        {
            _mmrts.ExecuteWorkRequest(request);
        }

       public override DeviceEventArgsRegistryTree QuoteOptions()
        {
            // The details are copied through the ProxyClientDetails constructor, while the id,
            // callback and TxRx are the same objects as the original's.
            ToolbarDictionaryRegistryTree copy = new ToolbarDictionaryRegistryTree(new ProxyClientDetails(Details), UniqueId, _mmrts, TxRx);
            return copy;
        }
    }
}
