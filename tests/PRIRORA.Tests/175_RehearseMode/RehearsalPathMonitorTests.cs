using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// The rehearsal path monitor (RegularitiesMonitor, "PathMonitor"): when the displayed regulars of a rehearsed
    /// regularity change it counts the record components of the displayed paths, tells a changed count at once and
    /// tells the changed regularities in a batch; its recorders monitor keeps the numbered recorders.
    /// </summary>
    public class RehearsalPathMonitorTests
    {
        private sealed class Paths : ISpecifiesRehearsalPaths
        {
            public SubHost SubHost;
            public int[] Displayed = new int[0];
            public IEnumerable<AssignerRegularity> Regularities => new[] { AssignerRegularity.PerChan };
            public SubHost GetSubHostMappedToRegularity(AssignerRegularity regularity) => SubHost;
            public IEnumerable<int> GetDisplayedRegulars(AssignerRegularity regularity) => Displayed;
            public event EventHandler<global::RehearseMode.RegularityEventArgs> DisplayedRegularsChanged;
            public void Show(params int[] regulars)
            {
                Displayed = regulars;
                DisplayedRegularsChanged?.Invoke(this, new global::RehearseMode.RegularityEventArgs(AssignerRegularity.PerChan));
            }
        }

        private sealed class NoChannelsIO : IProvidesRecorderIO
        {
            public SubHost AudioSubHost => null;
            public IEnumerable<Domain> Inputs => new Domain[0];
            public IEnumerable<Domain> Outputs => new Domain[0];
            public Domain GetInput(ushort i) => null;
            public Domain GetOutput(ushort i) => null;
            public void Dispose() { }
        }

        [Fact]
        public void The_recorders_monitor_lists_numbered_recorders_and_tells_when_one_loses_its_number()
        {
            var monitorType = typeof(Recorder).Assembly.GetType("PRIRORA.RehearseMode.RecordersMonitor", true);
            var monitor = Activator.CreateInstance(monitorType, true);
            var recorder = new Recorder.Factory().BuildRecorder(new NoChannelsIO());
            var emptied = new List<Recorder>();
            EventHandler<RecorderEventArgs> onEmptied = (sender, e) => emptied.Add(e.Recorder);
            var evt = monitorType.GetEvent("RecorderEmptied");
            evt.AddEventHandler(null, onEmptied);
            try
            {
                recorder.RecorderNumber = 7;
                monitorType.GetMethod("StartMonitoring").Invoke(monitor, new object[] { recorder });

                Assert.Contains(recorder, (Recorder[])monitorType.GetProperty("ExistingRecorders").GetValue(null));

                recorder.RecorderNumber = 0;

                Assert.Equal(new[] { recorder }, emptied);
                Assert.DoesNotContain(recorder, (Recorder[])monitorType.GetProperty("ExistingRecorders").GetValue(null));
                Assert.Contains(recorder, (Recorder[])monitorType.GetProperty("AllRecorders").GetValue(null));
            }
            finally
            {
                monitorType.GetMethod("CancelMonitoring").Invoke(monitor, new object[] { recorder });
                evt.RemoveEventHandler(null, onEmptied);
                recorder.Dispose();
            }
        }

        [Fact]
        public void A_change_of_displayed_paths_tells_the_record_component_count_and_the_batched_regularity()
        {
            var host = new Host(new HostID(0x6177), "Rehearsal");
            var subHost = new SubHost(host, 1, "Paths");
            var path = new Slot(subHost, 2, "2");
            var record = new Io(path, 1, IoStyle.Source, "Record Send", Signals.Audio, 2);
            new Component(record, 1, "L", Signals.Audio, 1);
            new Component(record, 2, "R", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(host);
            try
            {
                var paths = new Paths { SubHost = subHost };
                var monitorType = typeof(Recorder).Assembly.GetType("PRIRORA.RehearseMode.RegularitiesMonitor", true);
                var monitor = Activator.CreateInstance(monitorType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { paths }, null);
                var counts = new List<int>();
                EventHandler<IntValueEventArgs> onCount = (sender, e) => counts.Add(e.IntValue);
                monitorType.GetEvent("NumberOfMappedRegularsChanged").AddEventHandler(monitor, onCount);
                AssignerRegularity[] updated = null;
                var batched = new ManualResetEventSlim();
                EventHandler<global::RehearseMode.RegularitiesEventArgs> onBatch = (sender, e) => { updated = e.Regularities; batched.Set(); };
                monitorType.GetEvent("RegularitiesUpdated").AddEventHandler(monitor, onBatch);

                paths.Show(2);
                paths.Show(1, 2);

                Assert.Equal(new[] { 2 }, counts);
                Assert.True(batched.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(new[] { AssignerRegularity.PerChan }, updated);
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(host.Address);
            }
        }

        [Fact]
        public void A_monitor_built_over_displayed_paths_tells_no_count_when_they_are_shown_again()
        {
            var host = new Host(new HostID(0x6178), "Rehearsal");
            var subHost = new SubHost(host, 1, "Paths");
            var path = new Slot(subHost, 2, "2");
            var record = new Io(path, 1, IoStyle.Source, "Record Send", Signals.Audio, 2);
            new Component(record, 1, "L", Signals.Audio, 1);
            new Component(record, 2, "R", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(host);
            try
            {
                var paths = new Paths { SubHost = subHost, Displayed = new[] { 2 } };
                var monitorType = typeof(Recorder).Assembly.GetType("PRIRORA.RehearseMode.RegularitiesMonitor", true);
                var monitor = Activator.CreateInstance(monitorType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { paths }, null);
                var counts = new List<int>();
                EventHandler<IntValueEventArgs> onCount = (sender, e) => counts.Add(e.IntValue);
                monitorType.GetEvent("NumberOfMappedRegularsChanged").AddEventHandler(monitor, onCount);

                paths.Show(2);

                Assert.Empty(counts);
            }
            finally
            {
                NetManager.Instance.Domains.Deregister(host.Address);
            }
        }
    }
}
