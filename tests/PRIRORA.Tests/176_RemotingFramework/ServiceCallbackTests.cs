using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.RemotingFramework;
using Xunit;

namespace PRIRORA.Tests.RemotingFramework
{
    /// <summary>
    /// A service as the client side sees it: counts the subscription calls it receives.
    /// </summary>
    public sealed class CountingSubscriptionService : ISubscribesServiceCallbacks
    {
        public int Subscribes;
        public int Unsubscribes;
        public bool Fail;

        public void SubscribeCallback()
        {
            if (Fail)
            {
                throw new TimeoutException("service unreachable");
            }

            Subscribes++;
        }

        public void UnsubscribeCallback() => Unsubscribes++;
    }

    public sealed class CountingCallback : ServiceCallback<CountingSubscriptionService>
    {
    }

    public sealed class SubscriptionCache : ServerDataCache<CountingSubscriptionService>
    {
        public readonly ManualResetEventSlim Synced = new ManualResetEventSlim();

        public SubscriptionCache(ISubscribesToService subscriber) : base(null, subscriber)
        {
        }

        protected override void SyncCacheWithService() => Synced.Set();
    }

    public class ServiceCallbackTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public void SubscribingTwiceSubscribesOnceAndAnnouncesTheChange()
        {
            var service = new CountingSubscriptionService();
            var callback = new CountingCallback();
            var changed = new ManualResetEventSlim();
            callback.SubscriptionStateChanged += (sender, e) => changed.Set();

            callback.SubscribeToService(service);
            callback.SubscribeToService(service);

            Assert.True(callback.IsSubscribed);
            Assert.Equal(1, service.Subscribes);
            Assert.True(changed.Wait(Timeout));
        }

        [Fact]
        public void AFailedSubscriptionLeavesTheCallbackUnsubscribedSoItCanRetry()
        {
            var service = new CountingSubscriptionService { Fail = true };
            var callback = new CountingCallback();

            Assert.Throws<TimeoutException>(() => callback.SubscribeToService(service));
            Assert.False(callback.IsSubscribed);

            service.Fail = false;
            callback.SubscribeToService(service);
            Assert.True(callback.IsSubscribed);
        }

        [Fact]
        public void ALostConnectionOnlyResetsTheStateAndLeavesNothingToUnsubscribe()
        {
            var service = new CountingSubscriptionService();
            var callback = new CountingCallback();
            callback.SubscribeToService(service);

            callback.HandleDisconnectedFromService();
            callback.UnsubscribeFromService(service);

            Assert.False(callback.IsSubscribed);
            Assert.Equal(0, service.Unsubscribes);
        }

        [Fact]
        public void ACacheSyncsWhenItsCallbackSubscribesAndIsInvalidatedWhenItsConnectionIsLost()
        {
            var service = new CountingSubscriptionService();
            var callback = new CountingCallback();
            var cache = new SubscriptionCache(callback);
            var invalidated = new ManualResetEventSlim();
            cache.Invalidated += (sender, e) => invalidated.Set();

            callback.SubscribeToService(service);
            Assert.True(cache.Synced.Wait(Timeout));
            Assert.False(invalidated.IsSet);

            callback.HandleDisconnectedFromService();
            Assert.True(invalidated.Wait(Timeout));
        }

        [Fact]
        public void ADisposedServiceRefusesAnnouncements()
        {
            var service = new BellService();
            Assert.True(service.Ring("before"));

            service.Dispose();

            Assert.False(service.Ring("after"));
        }
    }
}
