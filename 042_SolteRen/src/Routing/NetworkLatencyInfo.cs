/*
 * Declares two more delegates of the same shape: one Request-derived argument, no return value.
 */
namespace SolteRen.Routing
{
    public delegate void NetworkLatencyCallback<TRequest>(TRequest request) where TRequest: Request;
    public delegate void SubscriptionCallback<TRequest>(TRequest request) where TRequest: Request;
}
