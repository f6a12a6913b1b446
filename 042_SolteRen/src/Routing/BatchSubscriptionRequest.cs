using System;

namespace SolteRen.Routing
{
    /// <summary>
    /// Aggregates several Subscriptions in one batch
    /// User needs to call DataManager.Instance.SetSubscriptions to dispatch
    /// </summary>
    public class BatchSubscriptionRequest : RequestWithCallback<BatchSubscriptionRequest>
    {

        /// <summary>
        /// create a subscription request.
        /// </summary>
        /// <param name="subscriptionBatch">the client configured subscriptions batch</param>
        public BatchSubscriptionRequest(IProvidesSubscriptionBatch subscriptionBatch)
            : base()
        {
            m_subscriptionBatch = subscriptionBatch;

            m_pointerToBatch = IntPtr.Zero;
        }

        public IProvidesSubscriptionBatch SubscriptionBatch
        {
            get
            {
                return this.m_subscriptionBatch;
            }
        }

        /// <summary>
        /// provides convenient string representation of this request
        /// </summary>
        /// <returns> request name followed by the subscription batch </returns>
        public override string ToString()
        {
            IProvidesSubscriptionBatch batch = this.SubscriptionBatch;
            return base.ToString() + " " + batch;
        }

        /// <summary>
        /// allocate address space in the heap (outside GC managed thread) for subscriptions that will be passed
        /// to the native dapi call in DataManager
        /// </summary>
        unsafe internal IntPtr AllocateResources(int subscriptionsCount)
        {
            unchecked
            {
                UInt64 sizeInBytes = ((UInt64)subscriptionsCount * 66);
                // Above this count the 64-bit product wraps around. The size is then forced to
                // UInt64.MaxValue so the allocation fails rather than returning a block that is
                // too small.
                if ((UInt64)subscriptionsCount > 279496122328932600)
                {
                    // would cause sizeInBytes to overflow. let's make sure conmon_alloc does not allocate
                    sizeInBytes = UInt64.MaxValue;
                }

                dr_batch_subscription* batchSubscriptions = (dr_batch_subscription*)Module1.AllocateMemory(sizeInBytes);
    
                // The pointer is kept so that FreeResources can release the block. Calling this
                // again before that overwrites and leaks the previous block.
                m_pointerToBatch = (IntPtr)batchSubscriptions;
        
                return m_pointerToBatch;
            }
        }

        /// <summary>
        /// frees these subscriptions, in the DataManager (native) thread.
        /// </summary>
        unsafe internal void FreeResources()
        {
            dr_batch_subscription* nativeSubscriptions = (dr_batch_subscription*)this.m_pointerToBatch.ToPointer();
            // Zeroing the pointer after the free makes a second call do nothing instead of freeing
            // the block twice.
            if (nativeSubscriptions != null)
            {
                Module1.FreeMemory((void*)nativeSubscriptions);
                m_pointerToBatch = IntPtr.Zero;
            }
        }

        private IProvidesSubscriptionBatch m_subscriptionBatch = null;

        private IntPtr m_pointerToBatch;

    }


}
