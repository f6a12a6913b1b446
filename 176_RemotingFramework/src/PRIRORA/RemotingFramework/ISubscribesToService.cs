/*
 * Declares subscription state and an event raised when that state changes.
 */
namespace PRIRORA.RemotingFramework
{
    using System;
    public interface ISubscribesToService
    {
        event EventHandler SubscriptionStateChanged;
        bool IsSubscribed { get; }
    }
}
