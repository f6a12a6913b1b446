using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SystemStartSequencerPelberia
{
    /// <summary>
    /// This machine's sequencer serves its Pelberia service (Singleton, InitService) on this machine's
    /// address; a controlling sequencer (a second SystemStartSequencerPelberia) reaches it there as a peer.
    /// </summary>
    [Collection("HostNetwork")]
    public class SystemStartSequencerPelberiaTests
    {
        /// <summary>
        /// The address this machine's service listens on (loopback while no network is set up).
        /// </summary>
        private static string Loopback => PRIRORA.NetworkUtils.HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress();

        private static IPelberiaDelegate Served
        {
            get
            {
                var pelberia = Singleton<PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia>.Instance;
                pelberia.InitService();
                return pelberia.Delegate;
            }
        }

        private static PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia ControllerOfLoopbackPeer()
        {
            var controller = new PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia();
            controller.AddRemoteClientIpAddressAndSlot(Loopback, 1);
            return controller;
        }

        [Fact]
        public void ExitOtherSystemStartSequencers_AsksThePeerToExitAndShutDown()
        {
            var served = Served;
            var received = new ManualResetEventSlim();
            bool? shutdown = null;
            EventHandler<ExitRequestedEventArgs> handler = (s, e) => { shutdown = e.Shutdown; received.Set(); };
            served.ExitRequested += handler;
            try
            {
                ControllerOfLoopbackPeer().ExitOtherSystemStartSequencers(true);
                Assert.True(received.Wait(10000));
                Assert.True(shutdown);
            }
            finally
            {
                served.ExitRequested -= handler;
            }
        }

        [Fact]
        public void RequestStackDumpOfOtherSystemStartSequencers_ReachesThePeer()
        {
            var served = Served;
            var received = new ManualResetEventSlim();
            EventHandler handler = (s, e) => received.Set();
            served.StackDumpRequested += handler;
            try
            {
                ControllerOfLoopbackPeer().RequestStackDumpOfOtherSystemStartSequencers();
                Assert.True(received.Wait(10000));
            }
            finally
            {
                served.StackDumpRequested -= handler;
            }
        }

        [Fact]
        public void WaitForOtherSystemStartSequencersToExit_EndsWhenThePeerReportsFullProgress()
        {
            var served = Served;
            EventHandler<ExitRequestedEventArgs> handler = (s, e) => served.UpdateExitProgress(100);
            served.ExitRequested += handler;
            try
            {
                var controller = ControllerOfLoopbackPeer();
                controller.ExitOtherSystemStartSequencers(false);
                var stopwatch = Stopwatch.StartNew();
                controller.WaitForOtherSystemStartSequencersToExit(20000);
                Assert.True(stopwatch.ElapsedMilliseconds < 15000);
            }
            finally
            {
                served.ExitRequested -= handler;
            }
        }

        [Fact]
        public void WaitForOtherSystemStartSequencersToExit_WaitsOutTheTimeoutWhileThePeerIsStillExiting()
        {
            var served = Served;
            EventHandler<ExitRequestedEventArgs> handler = (s, e) => served.UpdateExitProgress(50);
            served.ExitRequested += handler;
            try
            {
                var controller = ControllerOfLoopbackPeer();
                controller.ExitOtherSystemStartSequencers(false);
                var stopwatch = Stopwatch.StartNew();
                controller.WaitForOtherSystemStartSequencersToExit(1000);
                Assert.True(stopwatch.ElapsedMilliseconds >= 1000);
            }
            finally
            {
                served.ExitRequested -= handler;
            }
        }

        [Fact]
        public void Delegate_IsOnlyThereOnceTheServiceRuns_AndTriggersItsOwnShutdown()
        {
            Assert.Null(new PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia().Delegate);

            var served = Served;
            bool? shutdown = null;
            EventHandler<ExitRequestedEventArgs> handler = (s, e) => shutdown = e.Shutdown;
            served.ExitRequested += handler;
            try
            {
                served.TriggerSelfShutdown();
                Assert.True(shutdown);
                served.TriggerSelfExit();
                Assert.False(shutdown);
            }
            finally
            {
                served.ExitRequested -= handler;
            }
        }
    }
}
