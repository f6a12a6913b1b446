using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.GpiIO;
using PRIRORA.KvmCard;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.Tests.GpiIO;
using PRIRORA.Tests.IODevice;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using Xunit;
using Card = PRIRORA.KvmCard.KvmCard;

namespace PRIRORA.Tests.KvmCard
{
    /// <summary>
    /// The device end of a D122 KVM card on the stand-in FTDI bus: it answers the host's identity and
    /// initialise requests as the card does, records every frame the host sends and sends frames of
    /// its own.
    /// </summary>
    internal sealed class CardDevice
    {
        public const ushort KvmHardwareId = 0xD122;

        private readonly List<byte> pending = new List<byte>();
        private readonly List<Tuple<byte, byte[]>> frames = new List<Tuple<byte, byte[]>>();
        private readonly ushort hardwareId;

        public CardDevice(string serial, ushort hardwareId = KvmHardwareId)
        {
            this.hardwareId = hardwareId;
            Device = FtdiBus.Attach(serial);
            Device.Description = "PRIRORA D122 KVM";
            Device.OnHostWrite = Written;
        }

        public FtdiDevice Device { get; }

        public int Count
        {
            get { lock (frames) return frames.Count; }
        }

        /// <summary>The frames the host sent from position <paramref name="from"/> on, LED flashes left out.</summary>
        public List<Tuple<byte, byte[]>> Since(int from)
        {
            lock (frames) return frames.Skip(from).Where(f => f.Item1 != 27).ToList();
        }

        public List<Tuple<byte, byte[]>> All(byte code)
        {
            lock (frames) return frames.Where(f => f.Item1 == code).ToList();
        }

        public void Send(byte code, params byte[] payload)
        {
            var frame = new List<byte> { 0xFF, code, (byte)payload.Length };
            frame.AddRange(payload);
            frame.Add((byte)frame.Skip(1).Sum(b => b));
            Device.Send(frame.ToArray());
        }

        private void Written(byte[] data)
        {
            var received = new List<Tuple<byte, byte[]>>();
            lock (pending)
            {
                pending.AddRange(data);
                while (true)
                {
                    int start = pending.IndexOf(0xFF);
                    pending.RemoveRange(0, start < 0 ? pending.Count : start);
                    if (pending.Count < 3 || pending.Count < pending[2] + 4)
                        break;
                    received.Add(Tuple.Create(pending[1], pending.Skip(3).Take(pending[2]).ToArray()));
                    pending.RemoveRange(0, pending[2] + 4);
                }
            }
            foreach (var frame in received)
            {
                lock (frames) frames.Add(frame);
                if (frame.Item1 == 1)
                    Send(1, (byte)hardwareId, (byte)(hardwareId >> 8));
                else if (frame.Item1 == 5)
                    Send(5);
            }
        }
    }

    /// <summary>A surface's control on one of the card's functions: what it was shown and prepared with.</summary>
    internal sealed class Surface
    {
        public readonly EventAssignerControl Control;
        public readonly BlockingCollection<ValueEventArgs> Shown = new BlockingCollection<ValueEventArgs>();
        public readonly BlockingCollection<PrepareEventArgs> Prepared = new BlockingCollection<PrepareEventArgs>();

        public Surface(string functionName, AssignerRegularity regularity, int regular)
        {
            Control = new EventAssignerControl(functionName + ".134.Surface", regularity, regular, 0);
            Control.DisplayChanged += (s, e) => Shown.Add(e);
            Control.PrepareChanged += (s, e) => Prepared.Add(e);
            Assigner.TheAssigner.AssignById(Control, new FunctionId(functionName, regularity, regular, 0));
        }

        public ValueEventArgs Last => Shown.LastOrDefault();
    }

    /// <summary>
    /// One console with its KVM card, as the programs join them: the assigner; the audio server's
    /// card proxy manager, with a host that builds each new proxy's GPI I/O on a GPIO sub-host of
    /// the routing fixture's desk (GPI routing as 114's tests compose it); the console's card
    /// manager, and the card found on the FTDI bus, reported to the server and announced back. The
    /// card's controls and its proxy's functions have fixed names, so a process holds one card.
    /// </summary>
    internal static class KvmCardBed
    {
        public const string Serial = "KVM-134";

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        public static readonly List<KvmCardProxy> CreatedProxies = new List<KvmCardProxy>();
        public static TestEnvironment ServerEnvironment;
        public static SubHost GpioSubHost;
        public static Surface KvmControl, KvmConnections, PrimaryPosition, SecondaryPosition, FirmwareVersion;
        public static KvmCardManager Manager;
        public static CardDevice Device;
        public static Card TheCard;

        private static readonly Lazy<bool> s_started = new Lazy<bool>(() =>
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            RuntimeHelpers.RunClassConstructor(typeof(GpiRoutingTests).TypeHandle);
            ServerEnvironment = new TestEnvironment();
            ServerEnvironment.Services.Register(GpiIoRegistry.Instance);
            GpioSubHost = new SubHost(RoutingFixture.Desk, 0x134, "GPIO");
            NetManager.Instance.Domains.Register(GpioSubHost);
            KvmCardProxyManager.Instance.KvmCardProxyCreated += (sender, e) =>
            {
                CreatedProxies.Add(e.KvmCardProxy);
                e.KvmCardProxy.BuildAndRegisterGpiIO(ServerEnvironment, GpioSubHost);
            };
            KvmCardProxyManager.Instance.Initialise();

            Manager = Singleton<KvmCardManager>.Instance;
            KvmControl = new Surface("KVM Control", AssignerRegularity.PerConsole, 0);
            KvmConnections = new Surface("KVM Connection Function", AssignerRegularity.PerConsole, 0);
            PrimaryPosition = new Surface("KVM Screen Position", AssignerRegularity.PerScreen, 0);
            SecondaryPosition = new Surface("KVM Screen Position", AssignerRegularity.PerScreen, 1);
            FirmwareVersion = new Surface("KvmCardFirmwareVersionData", AssignerRegularity.PerConsole, 0);

            Device = new CardDevice(Serial);
            TheCard = (Card)Call(Manager, "AddKvmCard", Serial);
            Connect();
            Call(Get(Manager, "KvmCardInformationAssignerControl"), "SendKvmCardList");

            // The server makes the card's proxy and says so; the card joins its GPI drivers.
            WaitFor(() => (bool)Call(TheCard, "Query"));
            return true;
        });

        /// <summary>The bed, with the card online (opened again, as the card search does, if it went offline).</summary>
        public static void Start()
        {
            Assert.True(s_started.Value);
            if (TheCard.Connection == null)
                Connect();
        }

        /// <summary>One pass of the manager's card search over the card: open, start, go online.</summary>
        private static void Connect()
        {
            var connection = (Connection)Call(typeof(KvmCardManager), "OpenNewKvmCardConnection", Serial);
            Assert.NotNull(connection);
            Assert.True((bool)Call(typeof(Card), "StartKvmCard", connection));
            Call(TheCard, "OpenConnection", connection, Device.Device.Description);
        }

        public static object Call(object target, string name, params object[] args)
        {
            var type = target as Type ?? target.GetType();
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                             .Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static object Get(object target, string name)
        {
            return target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>Pin <paramref name="number"/> of the card's GPI inputs (slot 1) or outputs (slot 2) on <paramref name="subHost"/>.</summary>
        public static Component Pin(SubHost subHost, ushort slot, ushort number)
        {
            var io = ((Slot)NetManager.Instance.Domains.GetDomain(subHost.Address.CreateNested(slot))).SubDomains.Cast<Io>().Single();
            return (Component)NetManager.Instance.Domains.GetDomain(io.Address.CreateNested(number));
        }

        public static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>The first frame with this code that the host sent from position <paramref name="from"/> on.</summary>
        public static byte[] Awaited(int from, byte code)
        {
            byte[] payload = null;
            WaitFor(() => (payload = Device.Since(from).Where(f => f.Item1 == code).Select(f => f.Item2).FirstOrDefault()) != null);
            return payload;
        }

        public static T Awaited<T>(BlockingCollection<T> collection, Func<T, bool> match)
        {
            T found = default(T);
            WaitFor(() => (found = collection.LastOrDefault(match)) != null);
            return found;
        }

        public static string RunCommands(params string[] lines)
        {
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }
    }
}
