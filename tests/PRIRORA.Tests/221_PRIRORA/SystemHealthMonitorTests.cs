using System;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;
using ProtoBuf;
using Xunit;

namespace PRIRORA.Tests.SystemHealthMonitor
{
    /// <summary>
    /// The health data cache (one per process: each test uses its own kinds of data) and the data
    /// sources that read health values from assigner functions. A refused source fails an assertion,
    /// which writes to the console, so these run with the console tests.
    /// </summary>
    [Collection("Console")]
    public class SystemHealthMonitorTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process, shared with the other parts' tests.</summary>
        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static DataCache Cache => DataCache.Instance;

        [Fact]
        public void TheCacheAsksTheLocalSourceOnceAndThenServesItsValue()
        {
            int calls = 0;
            Cache.RegisterLocalDataSource(SysHealthInfoType.MainFppCpuTemperature, () => { calls++; return new SysHealthFloatData(41.5f); });

            var first = Cache.GetCachedData(SysHealthInfoType.MainFppCpuTemperature);
            var second = Cache.GetCachedData(SysHealthInfoType.MainFppCpuTemperature);

            Assert.Equal(41.5f, Assert.IsType<SysHealthFloatData>(first).FloatValue);
            Assert.Same(first, second);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void WithoutAValueNothingIsCachedAndTheSourceIsAskedAgain()
        {
            int calls = 0;
            Cache.RegisterLocalDataSource(SysHealthInfoType.MainFppStorageUsage, () => ++calls == 1 ? null : new SysHealthIntData(70));

            Assert.Null(Cache.GetCachedData(SysHealthInfoType.MainFppStorageUsage));
            Assert.Equal(70, Assert.IsType<SysHealthIntData>(Cache.GetCachedData(SysHealthInfoType.MainFppStorageUsage)).IntValue);
            Assert.Null(Cache.GetCachedData(SysHealthInfoType.Remote2StorageUsage));
        }

        [Fact]
        public void ASecondSourceForOneKindOfDataIsRefusedAndTheFirstKept()
        {
            Cache.RegisterLocalDataSource(SysHealthInfoType.MeterBridgeCpuTemperature, () => new SysHealthStringData("first"));

            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() =>
                Cache.RegisterLocalDataSource(SysHealthInfoType.MeterBridgeCpuTemperature, () => new SysHealthStringData("second")));
            Assert.Equal("first", ((SysHealthStringData)Cache.GetCachedData(SysHealthInfoType.MeterBridgeCpuTemperature)).StringValue);
        }

        [Fact]
        public void AnUpdatedValueIsServedFromTheCacheInsteadOfTheSource()
        {
            int calls = 0;
            Cache.RegisterLocalDataSource(SysHealthInfoType.MeterBridgeStorageUsage, () => { calls++; return new SysHealthIntData(1); });

            Cache.UpdateDataCache(SysHealthInfoType.MeterBridgeStorageUsage, new SysHealthErrorData("disk missing"));

            Assert.Equal("disk missing", Assert.IsType<SysHealthErrorData>(Cache.GetCachedData(SysHealthInfoType.MeterBridgeStorageUsage)).ErrorString);
            Assert.Equal(0, calls);
        }

        [Fact]
        public void HealthDataKeepsItsKindAndValuesAcrossTheWire()
        {
            var devices = new SysHealthNetworkIoDevicesData(new[]
            {
                new SysHealthNetworkIoDevice(3, "Stagebox", SysHealthStatus.Good, SysHealthStatus.Bad, SysHealthStatus.Good, SysHealthStatus.Unknown),
            });

            var copy = Assert.IsType<SysHealthNetworkIoDevicesData>(Serializer.DeepClone<SysHealthDataType>(devices));

            var device = Assert.Single(copy.ReadonlyNetworkIoDevicesArray);
            Assert.Equal(Tuple.Create(3, "Stagebox", SysHealthStatus.Bad, SysHealthStatus.Unknown),
                Tuple.Create(device.Index, device.DeviceName, device.PsuStatusB, device.NetworkStatusB));
        }

        [Fact]
        public void TheDevicesTableWidensItsNameColumnToTheLongestName()
        {
            var devices = new SysHealthNetworkIoDevicesData(new[]
            {
                new SysHealthNetworkIoDevice(1, "A", SysHealthStatus.Good, SysHealthStatus.Good, SysHealthStatus.Good, SysHealthStatus.Good),
                new SysHealthNetworkIoDevice(12, "Long stagebox name", SysHealthStatus.Bad, SysHealthStatus.Unknown, SysHealthStatus.Good, SysHealthStatus.Good),
            });

            var lines = devices.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal("SysHealthNetworkIoDevicesData has 2 entries", lines[0]);
            Assert.Equal("|Index|DeviceName        |PsuStatusA|PsuStatusB|NetworkStatusA|NetworkStatusB|", lines[1]);
            Assert.Equal("|   12|Long stagebox name|       Bad|   Unknown|          Good|          Good|", lines[3]);
        }

        [Fact]
        public void APsuSourceReadsGoodOrBadFromALitLedsColourAndUnknownOtherwise()
        {
            TheAssigner();
            var led = new ReadonlyLedAssignerFunction("HealthTests.Psu", AssignerRegularity.PerConsole, 0, 1, LedValueEventArgs.Create(LedStatus.On, LedColourType.Green));
            var psu = new PsuDataSource("HealthTests.Psu", AssignerRegularity.PerConsole, 0, 1, AssignerFunctionLocation.Here);
            var good = psu.SysHealthStatusData.Status;

            led.SendLedValueToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Red));
            var bad = psu.SysHealthStatusData.Status;
            led.SendLedValueToDisplays(LedValueEventArgs.Create(LedStatus.Off, LedColourType.Green));
            var unknown = psu.SysHealthStatusData.Status;

            Assert.Equal(new[] { SysHealthStatus.Good, SysHealthStatus.Bad, SysHealthStatus.Unknown }, new[] { good, bad, unknown });
        }

        [Fact]
        public void ANetworkAdapterSourceFollowsTheAdaptersIdText()
        {
            TheAssigner();
            var id = new ReadonlyStringAssignerFunction("HealthTests.AdapterId", AssignerRegularity.PerConsole, 0, 0, "{5C1B-01}");
            var adapter = new NetworkAdapterDataSource("HealthTests.AdapterId", AssignerRegularity.PerDanteConnectIODevice, 2, 0, AssignerFunctionLocation.Here);
            var first = adapter.UniqueAdapterId;

            id.SendValue("{5C1B-02}");

            Assert.Equal(new[] { "{5C1B-01}", "{5C1B-02}" }, new[] { first, adapter.UniqueAdapterId });
        }
    }

    /// <summary>The cache's console command; the interpreter and the console are process-wide.</summary>
    [Collection("Console")]
    public class DataCacheCommandTests
    {
        [Fact]
        public void TheShowCacheCommandListsTheSourcesAndTheCachedValues()
        {
            DataCache.Instance.RegisterLocalDataSource(SysHealthInfoType.Member1CpuTemperature, () => new SysHealthStatusData(SysHealthStatus.Good));
            DataCache.Instance.GetCachedData(SysHealthInfoType.Member1CpuTemperature);
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("DataCache.ShowCache\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }

            Assert.Matches(@"item Member1CpuTemperature took \S+ms to retrieve : SysHealthStatusData was Good", output.ToString());
            Assert.Contains("item Member1CpuTemperature is SysHealthStatusData was Good, expiry status: valid", output.ToString());
        }
    }
}
