using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The "Map" step's path display number maps (scrambled ConditionFactory, one per mapped path
    /// regularity of the map store ProcessProvider, with its map function ToolbarEventArgs): a system
    /// map starts numbered one to one (it is not stored with the show), a map is set whole, and one
    /// holding a display number twice is refused. The map function has a fixed name, so the test
    /// stands aside any function of that name while it runs.
    /// </summary>
    public class AudioServerPathDisplayNumMapTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static readonly Assembly AudioServer = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        static AudioServerPathDisplayNumMapTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void ASystemMapStartsOneToOneIsSetWholeAndRefusesARepeatedDisplayNumber()
        {
            var id = new FunctionId("PerVcaPathDisplayNumMap", AssignerRegularity.PerConsole, 0, 0);
            var functions = (IDictionary)typeof(Assigner).GetField("_localFunctions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TheAssigner());
            object before;
            lock (functions) { before = functions[id.HashU64]; functions.Remove(id.HashU64); }
            try
            {
                var type = AudioServer.GetType("AudioServer.ConditionFactory");
                var map = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { AssignerRegularity.PerVca, PathDisplayNumMapConstants.MapMode.System, null }, null);
                var current = (IReadOnlyList<int>)type.GetProperty("Map").GetValue(map);
                var oneToOne = Enumerable.Repeat(-1, AssignerRegularity.PerVca.Max() + 1).ToList();
                foreach (var regular in AssignerRegularity.PerVca.AllRegulars())
                    oneToOne[regular] = regular;
                Assert.True(current.Count > 1);
                Assert.Equal(oneToOne, current);

                var wanted = Enumerable.Range(0, current.Count).Reverse().ToList();
                type.GetMethod("IncreasePlugin").Invoke(map, new object[] { wanted });
                Assert.Equal(wanted, (IReadOnlyList<int>)type.GetProperty("Map").GetValue(map));

                var repeated = Enumerable.Repeat(1, current.Count).ToList();
                type.GetMethod("IncreasePlugin").Invoke(map, new object[] { repeated });
                Assert.Equal(wanted, (IReadOnlyList<int>)type.GetProperty("Map").GetValue(map));
            }
            finally
            {
                lock (functions) { functions.Remove(id.HashU64); if (before != null) functions[id.HashU64] = before; }
            }
        }

        [Fact]
        public void AValueThatIsNoMapLeavesTheInitialMap()
        {
            var id = new FunctionId("PerVcaPathDisplayNumMap", AssignerRegularity.PerConsole, 0, 0);
            var functions = (IDictionary)typeof(Assigner).GetField("_localFunctions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(TheAssigner());
            object before;
            lock (functions) { before = functions[id.HashU64]; functions.Remove(id.HashU64); }
            try
            {
                var type = AudioServer.GetType("AudioServer.ConditionFactory");
                var map = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { AssignerRegularity.PerVca, PathDisplayNumMapConstants.MapMode.System, null }, null);
                var initial = ((IReadOnlyList<int>)type.GetProperty("Map").GetValue(map)).ToList();
                var function = (GenericFunction)type.GetField("_mapFunction", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);

                function.SetValue(new RealValueEventArgs(3.0));
                Assert.Equal(initial, (IReadOnlyList<int>)type.GetProperty("Map").GetValue(map));
            }
            finally
            {
                lock (functions) { functions.Remove(id.HashU64); if (before != null) functions[id.HashU64] = before; }
            }
        }
    }
}
