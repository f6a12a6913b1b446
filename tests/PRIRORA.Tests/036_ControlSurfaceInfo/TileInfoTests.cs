using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.ControlSurfaceInfo;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.DeviceManagement;
using Xunit;

namespace PRIRORA.Tests.ControlSurfaceInfo
{
    public class TileInfoTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private sealed class Assignment : TileAssignment
        {
            public readonly List<bool> Assignments = new List<bool>();

            public Assignment(int tileId) : base(tileId) { }

            protected override void DoAssignment()
            {
                lock (Assignments) Assignments.Add(InTestMode);
            }
        }

        /// <summary>One tile monitor, with the returning-tile reports it has made, per test run.</summary>
        private static readonly Lazy<Tuple<TileInfo, PriroraDeviceManager, List<ServerLocation>>> s_monitor = new Lazy<Tuple<TileInfo, PriroraDeviceManager, List<ServerLocation>>>(() =>
        {
            _ = s_assigner.Value;
            // The tile device manager publishes the surface's tiles under "Tile Information".
            var devices = TileBed.Manager;
            var returned = new List<ServerLocation>();
            var tileInfo = new TileInfo(location => { lock (returned) returned.Add(location); });
            tileInfo.MonitorControlSurfaceTiles();
            return Tuple.Create(tileInfo, devices, returned);
        });

        /// <summary>Tile lists are handled on a pool task: wait for it.</summary>
        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return condition();
        }

        [Fact]
        public void ANewTileIsConfiguredOnceByItsTypesCallbackAndAReturningTileIsReported()
        {
            var tileInfo = s_monitor.Value.Item1;
            var devices = s_monitor.Value.Item2;
            var returned = s_monitor.Value.Item3;
            var configured = new List<int>();
            tileInfo.RegisterTileAddedCallback(TileType.L200Master, tile => { lock (configured) configured.Add(tile.TileId); return new Assignment(tile.TileId); });

            TileBed.Add(new TestTile(0x3601, TileType.L200Master));
            TileBed.Add(new TestTile(0x3602, TileType.L300Master));
            devices.SendTileInfoToFunction();
            Assert.True(WaitFor(() => { lock (configured) return configured.Count == 1; }));
            devices.SendTileInfoToFunction();

            Assert.True(WaitFor(() => { lock (returned) return returned.Contains(ServerLocation.AudioServer); }));
            lock (configured) Assert.Equal(new[] { 0x3601 }, configured);
        }

        [Fact]
        public void ATestModeSwitchPutsTheTilesAssignmentsIntoTestModeAndOffTakesThemOut()
        {
            _ = s_monitor.Value;
            var assignment = new Assignment(0x3603);
            var test = new EventAssignerControl("TileTestOnPress", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(test, new FunctionId("TileTestOn", AssignerRegularity.PerConsole, 0, 0));
            var soak = new EventAssignerControl("TileTestSoakPress", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(soak, new FunctionId("TileTestSoak", AssignerRegularity.PerConsole, 0, 0));
            var off = new EventAssignerControl("TileTestOffPress", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(off, new FunctionId("TileTestOff", AssignerRegularity.PerConsole, 0, 0));

            test.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            // Another test mode keeps the tiles in test mode: nothing is assigned again.
            soak.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            off.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.True(WaitFor(() => { lock (assignment.Assignments) return assignment.Assignments.Count >= 2; }));
            lock (assignment.Assignments) Assert.Equal(new[] { true, false }, assignment.Assignments);
        }
    }
}
