/*
 * A network client that reaches a remote device through the WCF callback channel of an
 * OperationContext supplied from outside. It counts as connected only while that context's channel
 * is in the Opened state. A send made while the channel is not open, or one that throws, is logged
 * and not rethrown.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class XmlFileResolverRegistryTree : DeviceEventArgsRegistryTree
    {
        /// <summary>
        /// Null until a caller sets CurrentContext; until then LoadControl is false, and LoadWindow
        /// throws CommunicationException.
        /// </summary>
        private OperationContext _context;

        public override bool LoadControl
        {
            get { return HideMethod; }
        }



        /// <summary>
        /// Creates a network proxy client for the given device.
        /// </summary>
        public XmlFileResolverRegistryTree( ProxyClientDetails details, Guid deviceId)
            : base(details, deviceId)
        {
            // The queue name includes the device id, and requests run at BelowNormal priority.
            TxRx = new PageInvokerRegistryTree("NetworkProxyClient " + deviceId + " requests", System.Threading.ThreadPriority.BelowNormal);
        }


        /// <summary>
        /// Used when copying, shares the request queue.
        /// </summary>
        private XmlFileResolverRegistryTree( ProxyClientDetails details, Guid deviceId, PageInvokerRegistryTree cr)
            : base(details, deviceId)
        {
            TxRx = cr;
        }

        public OperationContext CurrentContext
        {
            get { return _context; }
            set { _context = value; }
        }

        public IContextChannel CheckMenuItem
        {
            get
            {
                return (CurrentContext == null)
                    ? null
                    : CurrentContext.Channel;
            }
        }

        public bool HideMethod
        {
            get
            {
                // With a null context, CheckMenuItem is null, so this returns false without
                // reading State.
                return CheckMenuItem != null &&
                       CheckMenuItem.State == CommunicationState.Opened;
            }
        }

        protected override void NavigateSolution(ClientWorkRequest request)
        {
            // Checked again at send time because the channel can close after LoadWindow tested
            // LoadControl; either failure here is only logged.
            if (HideMethod)
            {
                try
                {
                    CurrentContext.GetCallbackChannel<IProjectServiceCallback>().ExecuteWorkRequest(request);
                }
                catch (Exception eEx)
                {
                    ProxyClientInfo.TraceEvent(TraceEventType.Error, 0, "ExecuteViaQueue: sending threw exception: {0}",
                                               eEx);
                }
            }
            else
            {
                ProxyClientInfo.TraceEvent(TraceEventType.Error, 0,
                    "ExecuteViaQueue: the channel was not open for sending");
            }
        }


        
        public override DeviceEventArgsRegistryTree QuoteOptions()
        {
            // The copy shares both the request channel and the current context with the original.
            XmlFileResolverRegistryTree copy = new XmlFileResolverRegistryTree(new ProxyClientDetails(Details), UniqueId, TxRx);
            copy.CurrentContext = CurrentContext;
            return copy;
        }
    }
}
