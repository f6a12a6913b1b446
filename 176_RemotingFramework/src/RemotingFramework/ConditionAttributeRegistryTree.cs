namespace PRIRORA.RemotingFramework
{
    using System;
    using System.Threading;

    using Utils;

    // normally I would call this class
    //    ClientCallbackComm<IContract> : CallbackCommunication
    // but wcf strongly suggests (forces) that the implementation needs
    // to have the same entity as the Contract, so I can't do this.
    public abstract class ConditionAttributeRegistryTree<TContract>
        where TContract : class
    {
        // since the delegates are only needed to represent 
        // the method, we don't need to keep a reference around
        readonly DomainAttributeStubLoader<TContract> stub;

        /// <summary>
        /// The handler added here keeps a reference to this object in subscriptionSource's event
        /// list for as long as it stays attached.
        /// </summary>
        protected ConditionAttributeRegistryTree(DomainAttributeStubLoader<TContract> stub, DialogStreamRegistryTree subscriptionSource)
        {
            this.stub = stub;
            subscriptionSource.userDataInitialized += this.OnSubscriptionStateChanged;
        }

        /// <summary>
        /// Derived proxy class has access to the underlying proxy through this property.
        /// </summary>
        protected DomainAttributeStubLoader<TContract> SplitStub
        {
            get { return this.stub; }
        }

        private void OnSubscriptionStateChanged(object sender, EventArgs e)
        {
            // sender is cast directly, so the handler works only when a DialogStreamRegistryTree
            // raises the event with itself as sender.
            if (((DialogStreamRegistryTree)sender).IsSubscribed)
            {
                this.SplitStore();
            }
            else
            {
                // sub and unsub events are triggered from a different thread
                this.NavigateSolution();
            }
        }

        // keeping with the convention established in the non-WCF friendly layer
        // these hooks are empty right now.
        protected virtual void SplitStore()
        {
        }

        // keeping with the convention established in the non-WCF friendly layer
        // the base class would call this in its Unsubscribed() and in the base dispose.
        // I think it would be used by only the lowest-level callbacks or those 
        // derived classes that have a need for the events.
        protected virtual void NavigateSolution()
        {
            this.RaiseQueryCache();
        }

        // Adding new EventHandler functionality is problematic for us, because
        // these callbacks are going to be created in the primary thread most of 
        // the time, and destroyed in the callback thread most of the time.
        // Since + and - are not thread safe for arbitrary events, we use an
        // interlocked exchange to protect the event.
        public event EventHandler queryCache
        {
            // Lock-free add: combine against a snapshot, and retry if another thread changed
            // handlers in between. Example: two threads adding at once both read null. One
            // CompareExchange wins; the other gets a non-null current, loops and combines onto it,
            // so neither handler is lost.
            add
            {
                EventHandler current = this.handlers;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref this.handlers, combined, previous);
                }
                while (current != previous);
            }

            // Delegate.Remove drops the last matching entry. Removing a handler that was never
            // added leaves the list unchanged, so the same delegate reference used to add must be
            // used here.
            remove
            {
                EventHandler current = this.handlers;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref this.handlers, remaining, previous);
                }
                while (current != previous);
            }
        }

        private EventHandler handlers;

        // keeping with the convention established in the non-WCF friendly layer.  Shields this class from
        // having it's reference to the delegate I made public above being released.  In the old code
        // we were trying to leak the DelegateWCFWrapper object, now we are just going to leak the delegate
        // which should be smaller.  Of course be sure to use the same delegate reference to remove
        // the deleate from the event list (or end up never removing anything.  Or maybe you intend
        // to be doing that anyway...).
        private void RaiseQueryCache()
        {
            // The copy is taken before the null check, so a concurrent remove that empties the
            // list cannot cause a null invoke.
            EventHandler delegateCopy = this.handlers;
            if (delegateCopy != null)
            {
                delegateCopy(this, EventArgs.Empty);
            }
        }
    }
}
