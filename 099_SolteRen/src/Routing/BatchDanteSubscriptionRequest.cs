/*
 * Keeps a map from receive channels to subscriptions and owns an unmanaged buffer sized for that
 * batch. AllocateResources first frees any earlier buffer, then asks Module1.AllocateMemory for 66
 * bytes per subscription and returns the pointer, which this object still owns. Dispose, the
 * finalizer and the next AllocateResources all free it through DeallocateResources, which then
 * zeroes the pointer so a second release does nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.Routing
{
    public class BatchDanteSubscriptionRequest : RequestWithCallback<BatchDanteSubscriptionRequest>, IDisposable
    {
        /// <summary>
        /// Holds the caller's dictionary itself rather than a copy, so later changes the caller
        /// makes show up here and in the ToString count.
        /// </summary>
        private Dictionary<RxChannel, DanteSubscription> m_subscriptionsByRxChannel;
        private IntPtr m_pointerToBatch;

        public BatchDanteSubscriptionRequest(Dictionary<RxChannel, DanteSubscription> subscriptions)
        {
            m_subscriptionsByRxChannel = subscriptions;
            m_pointerToBatch = IntPtr.Zero;
        }

        public Dictionary<RxChannel, DanteSubscription> SubscriptionsByRxChannel
        {
            get { return m_subscriptionsByRxChannel; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Appends the entry count after the base text, for example "[3]" for three
            // subscriptions.
            sb.Append(base.ToString()).Append("[").Append(m_subscriptionsByRxChannel.Count).Append("]");
            return sb.ToString();
        }

        internal unsafe IntPtr AllocateResources(int subscriptionsCount)
        {
            DeallocateResources();
            ulong count = (ulong)subscriptionsCount;
            // For example, 10 subscriptions ask for 660 bytes; the product is capped at
            // ulong.MaxValue instead of wrapping.
            ulong size = count <= ulong.MaxValue / 66ul ? count * 66ul : ulong.MaxValue;
            m_pointerToBatch = new IntPtr(Module1.AllocateMemory(size));
            // Keeps this object reachable until the pointer is stored, so the finalizer cannot run
            // while the allocation is in progress.
            GC.KeepAlive(this);
            return m_pointerToBatch;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool IsRoutingRequestImpl()
        {
            return true;
        }

        ~BatchDanteSubscriptionRequest()
        {
            DeallocateResources();
        }

        private unsafe void DeallocateResources()
        {
            var ptr = (dr_batch_subscription*)m_pointerToBatch.ToPointer();
            if (ptr != null)
            {
                Module1.FreeMemory((void*)ptr);
                m_pointerToBatch = IntPtr.Zero;
            }
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            DeallocateResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
