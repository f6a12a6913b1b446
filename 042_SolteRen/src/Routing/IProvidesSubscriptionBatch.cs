/*
 * Supplies subscriptions to apply, keyed by the receiving channel.
 */
using System.Collections.Generic;

namespace SolteRen.Routing
{

    public interface IProvidesSubscriptionBatch
    {

        Dictionary<RxChannel, Subscription> Batch { get; }

    }

}
