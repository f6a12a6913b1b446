using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.DanteDotNet.Routing;
using Xunit;
using DanteRuntime = PRIRORA.DanteDotNet.DanteRuntime;

namespace PRIRORA.Tests.DanteDotNet
{
    [Collection("Console")]
    public class DanteRuntimeTests
    {
        /// <summary>
        /// A runtime whose steps the test makes itself, with no thread of its own.
        /// </summary>
        private sealed class StepRuntime : DanteRuntime
        {
            public StepRuntime(global::SolteRen.DapiEnvironment environment) : base(environment, new TraceSource("StepRuntime")) { }

            public bool WorkIsAvailable => RuntimeWorkIsAvailable();

            public void Step(uint allowedMs) => RuntimeSubmitExternalRequests(allowedMs);
        }

        private sealed class Disposable : IDisposable
        {
            public int Disposals { get; private set; }

            public void Dispose() => Disposals++;
        }

        [Fact]
        public void EachStepSubmitsTheWorkInItsOrderUntilOneAsksForTheRestOfTheStep()
        {
            using (var environment = new global::SolteRen.DapiEnvironment())
            {
                var runtime = new StepRuntime(environment);
                var ran = new List<DanteRuntime.WorkType>();
                bool routingCarriesOn = false;
                runtime.RegisterProcessWork(DanteRuntime.WorkType.Routing, ms => { ran.Add(DanteRuntime.WorkType.Routing); return true; });
                runtime.RegisterProcessWork(DanteRuntime.WorkType.Browser, ms => { ran.Add(DanteRuntime.WorkType.Browser); return routingCarriesOn; });
                runtime.RegisterProcessWork(DanteRuntime.WorkType.DomainHandler, ms => { ran.Add(DanteRuntime.WorkType.DomainHandler); return true; });

                runtime.Step(10);
                Assert.True(new[] { DanteRuntime.WorkType.DomainHandler, DanteRuntime.WorkType.Browser }.SequenceEqual(ran));

                ran.Clear();
                routingCarriesOn = true;
                runtime.UnregisterProcessWork(DanteRuntime.WorkType.DomainHandler);
                runtime.Step(10);
                Assert.True(new[] { DanteRuntime.WorkType.Browser, DanteRuntime.WorkType.Routing }.SequenceEqual(ran));
            }
        }

        [Fact]
        public void WorkIsAvailableWhileAnyCheckSaysSoOrSomethingWaitsToBeDisposed()
        {
            using (var environment = new global::SolteRen.DapiEnvironment())
            {
                var runtime = new StepRuntime(environment);
                bool queued = false;
                Func<bool> check = () => queued;
                runtime.RegisterWorkIsAvailableCallback(check);
                Assert.False(runtime.WorkIsAvailable);

                queued = true;
                Assert.True(runtime.WorkIsAvailable);
                runtime.UnregisterWorkIsAvailableCallback(check);
                Assert.False(runtime.WorkIsAvailable);

                var disposable = new Disposable();
                runtime.DisposeOnRuntimeThread(disposable);
                Assert.True(runtime.WorkIsAvailable);
                runtime.Step(10);
                Assert.Equal(1, disposable.Disposals);
                Assert.False(runtime.WorkIsAvailable);
            }
        }
    }

    public class PerNetworkResourcesTests
    {
        [Fact]
        public void ResourcesGoToThePrimaryThenTheSecondaryNetworkAndAnyMoreAreLeftOut()
        {
            var names = PerNetworkResources<string>.BuildFrom(new[] { "a", "b", "c" });

            Assert.True(new[] { NetworkId.Primary, NetworkId.Secondary }.SequenceEqual(names.Select(pair => pair.Key)));
            Assert.Equal(new[] { "a", "b" }, names.ToArray());
            Assert.Equal(new[] { 1, 1 }, PerNetworkResources<int>.BuildFrom(names, name => name.Length).ToArray());
        }

        [Fact]
        public void SetsAreEqualWhenTheyHoldEqualResourcesForTheSameNetworks()
        {
            var both = PerNetworkResources<bool>.BuildFrom(new[] { true, false });

            Assert.Equal(both, PerNetworkResources<bool>.BuildFrom(new[] { true, false }));
            Assert.Equal(both.GetHashCode(), PerNetworkResources<bool>.BuildFrom(new[] { true, false }).GetHashCode());
            Assert.NotEqual(both, PerNetworkResources<bool>.BuildFrom(new[] { true, true }));
            Assert.NotEqual(both, PerNetworkResources<bool>.BuildFrom(new[] { true }));
        }

        [Fact]
        public void AnUpdateGivesOnlyTheResourcesItChanged()
        {
            var connections = PerNetworkResources<DeviceConnection>.BuildFrom(new[] { new DeviceConnection("eth0", null), new DeviceConnection("eth1", null) });
            var reported = PerNetworkResources<string>.BuildFrom(new[] { "same", "new" });

            var changed = connections.UpdateFrom(reported, (connection, status) => status == "new");

            Assert.Equal(NetworkId.Secondary, changed.Single().Key);
            Assert.Equal("eth1", changed.Single().Value.InterfaceName);
        }
    }

    public class ProfilerTests
    {
        [Fact]
        public void OnlyWorkThatOverrunsTheThresholdIsKeptAndFailingWorkCountsToo()
        {
            var profiler = new Profiler(this) { PunctualityThresholdInTicks = Stopwatch.Frequency / 100 };

            profiler.Run(() => { }, "quick");
            profiler.Run(() => Thread.Sleep(50), "slow");
            Assert.Throws<InvalidOperationException>(() => profiler.Run(() => { Thread.Sleep(50); throw new InvalidOperationException(); }, "failing"));

            Assert.Equal(new[] { "slow", "failing" }, profiler.TardyWork.Select(record => record.CallingContext));
            Assert.True(profiler.TardyWork.All(record => record.DurationTicks > profiler.PunctualityThresholdInTicks));
        }

        [Fact]
        public void AnEventIsRaisedWithTheOwnerAsSenderAndAnEventWithoutHandlersIsNoWork()
        {
            var profiler = new Profiler(this) { PunctualityThresholdInTicks = -1 };
            object sender = null;

            profiler.Raise<EventArgs>(null, EventArgs.Empty, "nobody");
            profiler.Raise<EventArgs>((s, e) => sender = s, EventArgs.Empty, "somebody");

            Assert.Same(this, sender);
            Assert.Equal(new[] { "somebody" }, profiler.TardyWork.Select(record => record.CallingContext));
        }
    }

    public class DeviceStatusHandlerTests
    {
        private sealed class Handler : TimeoutRetryDeviceStatusHandler
        {
            public Handler() : base(new TraceSource("Handler")) { }

            public int Requests { get; private set; }

            public int Resets { get; private set; }

            public void Received() => OnStatusUpdateReceived();

            protected override void RequestStatusUpdate() => Requests++;

            protected override void ResetStatus() => Resets++;
        }

        [Fact]
        public void ValidatingRequestsTheStatusAndAReplyMarksItReceivedUntilItIsInvalidated()
        {
            using (var handler = new Handler())
            {
                handler.ValidateStatus();
                Assert.Equal(1, handler.Requests);
                Assert.Equal(1, handler.StatusQueryAttempts);
                Assert.False(handler.HasReceivedStatus);

                handler.Received();
                Assert.True(handler.HasReceivedStatus);

                handler.InvalidateStatus();
                Assert.False(handler.HasReceivedStatus);
                Assert.Equal(1, handler.Resets);
            }
        }
    }

    public class RequestResultTests
    {
        [Fact]
        public void OnlyAnAcceptedChangeIsNoError()
        {
            Assert.False(ClockStatusChangeRequestResult.Ok.IsError());
            Assert.True(ClockStatusChangeRequestResult.NoChange.IsError());
            Assert.False(SampleRateChangeRequestResult.Ok.IsError());
            Assert.True(SampleRateChangeRequestResult.RateUnsupported.IsError());
        }

        [Fact]
        public void AdHocDomainNamesAreKnownWhateverTheirCase()
        {
            Assert.True(AdHocDomainExtensions.IsAdHocDomainName("Ad-Hoc"));
            Assert.True(AdHocDomainExtensions.IsAdHocDomainName("UNMANAGED"));
            Assert.False(AdHocDomainExtensions.IsAdHocDomainName("Studio A"));
        }
    }
}
