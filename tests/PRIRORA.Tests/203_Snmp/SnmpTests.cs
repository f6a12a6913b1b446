using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Snmp;
using PRIRORA.SystemHealthMonitor;
using Xunit;

namespace PRIRORA.Tests.Snmp
{
    internal static class Agent
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process, as in the program.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>The store the console's agent serves, built once as the program builds it.</summary>
        private static readonly Lazy<ObjectStore> s_store = new Lazy<ObjectStore>(() => { _ = s_assigner.Value; return BuildObjectStore.GetLiveObjectStore(); });

        private static int s_next;

        public static Assigner TheAssigner => s_assigner.Value;

        public static ObjectStore Store => s_store.Value;

        public static string Unique(string name) => name + ".203." + Interlocked.Increment(ref s_next);

        public static ISnmpData Get(string oid) => Store.GetObject(new ObjectIdentifier(oid))?.Data;

        public static Type Type(string name) => typeof(BuildObjectStore).Assembly.GetType("PRIRORA.Snmp." + name, true);

        public static ScalarObject New(string name, params object[] args) => (ScalarObject)Activator.CreateInstance(Type(name), args);
    }

    /// <summary>A function that shows LED states on the status controls it is assigned to.</summary>
    internal sealed class LedFunction : AssignerFunction
    {
        public LedFunction(string name) : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch) { }

        protected override void Input(ValueEventArgs e) { }

        public void Show(ValueEventArgs e) => SendToDisplays(e);
    }

    public class ObjectStoreTests
    {
        private const string Product = "1.3.6.1.4.1.28174.11";

        [Fact]
        public void TheLiveStoreServesTheSystemGroupAndTheLiveProductObjects()
        {
            Assert.Equal(Environment.MachineName, Agent.Get("1.3.6.1.2.1.1.5.0").ToString());
            Assert.IsType<TimeTicks>(Agent.Get("1.3.6.1.2.1.1.3.0"));
            Assert.Equal(new ObjectIdentifier("1.3.6.1.2.1.31"), Agent.Get("1.3.6.1.2.1.1.9.1.2.2"));
            Assert.Equal(new Integer32(1), Agent.Get(Product + ".1.1.2.0"));
            Assert.Equal(new Integer32(1), Agent.Get(Product + ".1.2.3.0"));
            // The DSP supplies and the OCP and studio adapters are broadcast consoles' only.
            Assert.Null(Agent.Get(Product + ".1.1.3.0"));
            Assert.Null(Agent.Get(Product + ".1.2.4.0"));
            Assert.Null(Agent.Get("1.3.6.1.4.1.28174.10.1.1.1.0"));
        }

        [Fact]
        public void AWalkVisitsTheObjectsInOidOrderAcrossScalarsAndTables()
        {
            var walked = new List<string>();
            var id = new ObjectIdentifier("1.3.6.1.2.1.1");
            ScalarObject next;
            while ((next = Agent.Store.GetNextObject(id)) != null && walked.Count < 12)
            {
                walked.Add(next.Id.ToString());
                id = next.Id;
            }

            Assert.Equal(new[] { "1.3.6.1.2.1.1.1.0", "1.3.6.1.2.1.1.2.0", "1.3.6.1.2.1.1.3.0", "1.3.6.1.2.1.1.4.0", "1.3.6.1.2.1.1.5.0", "1.3.6.1.2.1.1.6.0",
                                 "1.3.6.1.2.1.1.7.0", "1.3.6.1.2.1.1.8.0", "1.3.6.1.2.1.1.9.1.1.1", "1.3.6.1.2.1.1.9.1.1.2", "1.3.6.1.2.1.1.9.1.2.1", "1.3.6.1.2.1.1.9.1.2.2" }, walked);
        }

        [Fact]
        public void TheInterfaceTableHasARowForEachInterfaceOfTheMachine()
        {
            int count = ((Integer32)Agent.Get("1.3.6.1.2.1.2.1.0")).ToInt32();

            Assert.Equal(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Length, count);
            Assert.NotNull(Agent.Get("1.3.6.1.2.1.2.2.1.3." + count));
            Assert.Null(Agent.Get("1.3.6.1.2.1.2.2.1.3." + (count + 1)));
            Assert.IsType<Gauge32>(Agent.Get("1.3.6.1.2.1.2.2.1.5.1"));
        }

        [Fact]
        public void ProductObjectsAreReadOnlyAndSystemContactIsWritable()
        {
            var psu = Agent.Store.GetObject(new ObjectIdentifier(Product + ".1.1.1.0"));
            Assert.Throws<AccessFailureException>(() => psu.Data = new Integer32(2));

            var contact = Agent.Store.GetObject(new ObjectIdentifier("1.3.6.1.2.1.1.4.0"));
            contact.Data = new OctetString("desk engineer");
            Assert.Equal("desk engineer", contact.Data.ToString());
        }
    }

    public class StatusObjectTests
    {
        private const string Product = "1.3.6.1.4.1.28174.11";

        private static LedFunction AssignTo(string control, int index)
        {
            var function = new LedFunction(Agent.Unique("PsuPowerStatus"));
            Agent.TheAssigner.AssignById(new ControlId(control, AssignerRegularity.PerConsole, 0, index), function.Id);
            return function;
        }

        [Fact]
        public void ThePowerSupplyStatusFollowsItsLed()
        {
            _ = Agent.Store;
            var supply = AssignTo("Snmp.Object.PsuStatus", 1);

            supply.Show(LedValueEventArgs.Create(LedStatus.On, LedColourType.Green));
            Assert.Equal(new Integer32(2), Agent.Get(Product + ".1.1.2.0"));
            // Only the second supply's control (sub index 1) was assigned.
            Assert.Equal(new Integer32(1), Agent.Get(Product + ".1.1.1.0"));

            supply.Show(LedValueEventArgs.Create(LedStatus.On, LedColourType.Red));
            Assert.Equal(new Integer32(3), Agent.Get(Product + ".1.1.2.0"));

            supply.Show(LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Green));
            Assert.Equal(new Integer32(1), Agent.Get(Product + ".1.1.2.0"));
        }

        [Fact]
        public void AnAdapterReadsUpWhileItsLedIsLitAndUnknownWithoutALed()
        {
            _ = Agent.Store;
            var adapter = AssignTo("Snmp.Object.ConnectivityNic", 0);

            adapter.Show(LedValueEventArgs.Create(LedStatus.Flash));
            Assert.Equal(new Integer32(2), Agent.Get(Product + ".1.2.3.0"));

            adapter.Show(LedValueEventArgs.Create(LedStatus.Off));
            Assert.Equal(new Integer32(3), Agent.Get(Product + ".1.2.3.0"));

            adapter.Show(BoolValueEventArgs.True);
            Assert.Equal(new Integer32(1), Agent.Get(Product + ".1.2.3.0"));
        }
    }

    public class HealthObjectTests
    {
        [Fact]
        public void AnIntegerReadingIsServedAndAnErrorOrMissingReadingIsNoSuchObject()
        {
            var usage = Agent.New("DirectoryHelperDriveConverter", "1.3.6.1.4.1.28174.11.2.1.0", SysHealthInfoType.Remote1StorageUsage);
            Assert.IsType<NoSuchObject>(usage.Data);

            DataCache.Instance.UpdateDataCache(SysHealthInfoType.Remote1StorageUsage, new SysHealthIntData(42));
            Assert.Equal(new Integer32(42), usage.Data);

            DataCache.Instance.UpdateDataCache(SysHealthInfoType.Remote1StorageUsage, new SysHealthErrorData("disk gone"));
            Assert.IsType<NoSuchObject>(usage.Data);

            // A reading of another kind is not an integer reading.
            DataCache.Instance.UpdateDataCache(SysHealthInfoType.Remote1StorageUsage, new SysHealthStatusData(SysHealthStatus.Good));
            Assert.IsType<NoSuchObject>(usage.Data);
        }

        [Fact]
        public void StatusAndTemperatureReadingsAreServedAsIntegers()
        {
            var status = Agent.New("ProjectHelperDriveConverter", "1.3.6.1.4.1.28174.11.2.2.0", SysHealthInfoType.NetworkIOStatus);
            DataCache.Instance.UpdateDataCache(SysHealthInfoType.NetworkIOStatus, new SysHealthStatusData(SysHealthStatus.Bad));
            Assert.Equal(new Integer32((int)SysHealthStatus.Bad), status.Data);

            // Temperatures are served in tenths of a degree.
            var temperature = Agent.New("BitmapConverterSymbolSite", "1.3.6.1.4.1.28174.11.2.3.0", SysHealthInfoType.Remote2CpuTemperature);
            DataCache.Instance.UpdateDataCache(SysHealthInfoType.Remote2CpuTemperature, new SysHealthFloatData(51.26f));
            Assert.Equal(new Integer32(513), temperature.Data);
        }

        private sealed class Store : ObjectStore
        {
        }

        [Fact]
        public void TheStorageTableHasAnIndexAndAPercentageColumnRowPerDrive()
        {
            var store = new Store();
            store.Add(new StoragePercentageTable("1.3.6.1.4.1.28174.11.3", SysHealthInfoType.Remote2StorageUsage));
            Assert.Null(store.GetNextObject(new ObjectIdentifier("1.3.6.1.4.1.28174.11.3")));

            DataCache.Instance.UpdateDataCache(SysHealthInfoType.Remote2StorageUsage, new SysHealthFloatArrayData(new[] { 0.257f, 0.999f }));

            Assert.Equal(new Integer32(1), store.GetObject(new ObjectIdentifier("1.3.6.1.4.1.28174.11.3.1.2")).Data);
            Assert.Equal(new Integer32(25), store.GetObject(new ObjectIdentifier("1.3.6.1.4.1.28174.11.3.2.1")).Data);
            Assert.Equal(new Integer32(99), store.GetObject(new ObjectIdentifier("1.3.6.1.4.1.28174.11.3.2.2")).Data);
            Assert.Null(store.GetObject(new ObjectIdentifier("1.3.6.1.4.1.28174.11.3.2.3")));
        }
    }

    public class RequestLoggerTests : TraceListener
    {
        private readonly List<string> lines = new List<string>();

        public override void Write(string message) { }

        public override void WriteLine(string message) { }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            lock (lines) lines.Add(message);
        }

        private sealed class Pdu : ISnmpPdu
        {
            public SnmpType TypeCode { get; set; }
            public Integer32 RequestId => new Integer32(7);
            public Integer32 ErrorStatus { get; set; } = new Integer32(0);
            public Integer32 ErrorIndex => new Integer32(0);
            public IList<Variable> Variables { get; set; } = new List<Variable>();
        }

        private sealed class Message : ISnmpMessage
        {
            public VersionCode Version { get; set; }
            public SecurityParameters Parameters { get; set; }
            public ISnmpPdu Pdu { get; set; }
        }

        private sealed class Context : ISnmpContext
        {
            public ListenerBinding Binding { get; set; }
            public ISnmpMessage Request { get; set; }
            public ISnmpMessage Response { get; set; }
            public IPEndPoint Sender { get; set; }
            public DateTime CreatedTime { get; set; } = DateTime.Now;
        }

        private string[] Log(ISnmpContext context, SourceLevels level)
        {
            var trace = new SeverityTraceSource(Agent.Unique("SnmpRequests"), level);
            trace.Listeners.Add(this);
            var logger = (ILogger)Activator.CreateInstance(Agent.Type("SnmpTraceLogger"), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { trace }, null);
            logger.Log(context);
            lock (lines) return lines.ToArray();
        }

        private static Context Request(VersionCode version, params string[] ids)
        {
            return new Context
            {
                Binding = new ListenerBinding(new IPEndPoint(IPAddress.Loopback, 161)),
                Sender = new IPEndPoint(IPAddress.Loopback, 40000),
                Request = new Message
                {
                    Version = version,
                    Parameters = new SecurityParameters(new OctetString("monitor")),
                    Pdu = new Pdu { TypeCode = SnmpType.GetRequestPdu, Variables = ids.Select(i => new Variable(new ObjectIdentifier(i), null)).ToList() }
                }
            };
        }

        [Fact]
        public void AVerboseLogLineHasTenFieldsWithTheUserOnlyForVersion3()
        {
            var v3 = Request(VersionCode.V3, "1.3.6.1.2.1.1.3.0", "1.3.6.1.2.1.1.5.0");
            v3.Response = new Message { Version = VersionCode.V3, Pdu = new Pdu { TypeCode = SnmpType.ResponsePdu, ErrorStatus = new Integer32(2) } };
            string[] fields = Log(v3, SourceLevels.Verbose).Single().Split(' ');

            // The UTC time takes the first fields; the rest are counted from the end.
            Assert.Equal(new[] { "127.0.0.1", "GetRequestPdu", "1.3.6.1.2.1.1.3.0;1.3.6.1.2.1.1.5.0", "161", "monitor", "127.0.0.1", "NoSuchName", "V3" },
                         fields.Skip(fields.Length - 9).Take(8));

            lines.Clear();
            fields = Log(Request(VersionCode.V2), SourceLevels.Verbose).Single().Split(' ');
            Assert.Equal(new[] { "GetRequestPdu", "-", "161", "-", "127.0.0.1", "-", "V2" }, fields.Skip(fields.Length - 8).Take(7));
        }

        [Fact]
        public void NothingIsLoggedUnlessVerboseTracingIsOn()
        {
            Assert.Empty(Log(Request(VersionCode.V2, "1.3.6.1.2.1.1.3.0"), SourceLevels.Information));
        }
    }

    public class SnmpSettingsFunctionTests
    {
        [Fact]
        public void OffTheConsoleHardwareSnmpIsForcedOffAndCannotBeSwitchedOn()
        {
            PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            _ = Agent.TheAssigner;
            var enabled = new SnmpEnableFunction(Agent.Unique("Snmp.Enabled"), AssignerRegularity.PerConsole, 0, 0);

            Assert.False(PRIRORA.UtilsLib.ProcessUtil.SupportsSnmp);
            Assert.False(enabled.CurrentBoolValue.BoolValue);
            // Its input is already invalid: making it so again changes nothing.
            Assert.False(((DisableableAssignerFunction)enabled.GenericAssignerFunction).SetInputValidity(InputValidity.InputInvalid, false));
        }

        [Fact]
        public void TheAuthenticationProtocolReportsOnlyAChange()
        {
            PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            _ = Agent.TheAssigner;
            var protocol = new SnmpAuthProtocolGenericFunction(Agent.Unique("Snmp.AuthProtocol"), AssignerRegularity.PerConsole, 0, 0, SnmpAuthenticationProtocol.Sha, new[] { "AutP", "SNMP Authentication Protocol" });
            int updates = 0;
            protocol.OnUpdated = () => updates++;

            protocol.SetValue(EnumValueEventArgs<SnmpAuthenticationProtocol>.GetEnumValueEventArgs(SnmpAuthenticationProtocol.Sha), false);
            Assert.Equal(0, updates);

            protocol.SetValue(EnumValueEventArgs<SnmpAuthenticationProtocol>.GetEnumValueEventArgs(SnmpAuthenticationProtocol.Md5), false);
            Assert.Equal(1, updates);
        }
    }
}
