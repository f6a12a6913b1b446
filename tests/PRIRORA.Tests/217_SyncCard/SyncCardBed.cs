using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Communication.Ftdi;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.SyncCard;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using PRIRORA.ValdaRio;
using Xunit;

namespace PRIRORA.Tests.SyncCard
{
    /// <summary>
    /// The device end of a sync card on the stand-in FTDI bus: it frames what the host writes
    /// (STX, code, length, payload, sum), records it, and answers as the card does: core and main
    /// status (in boot mode until the host enables the main program), EEPROM writes acknowledged,
    /// GPI data on request.
    /// </summary>
    internal sealed class SyncCardDevice
    {
        private readonly List<byte> pending = new List<byte>();
        private readonly List<Tuple<byte, byte[]>> frames = new List<Tuple<byte, byte[]>>();
        private byte coreStatus;

        public SyncCardDevice(string serial)
        {
            Device = FtdiBus.Attach(serial);
            Device.Description = "FT245R USB FIFO";
            Device.OnHostWrite = Written;
        }

        public FtdiDevice Device { get; }

        public byte[] GpiInputs = new byte[4];

        public int Count
        {
            get { lock (frames) return frames.Count; }
        }

        public List<Tuple<byte, byte[]>> Since(int from)
        {
            lock (frames) return frames.Skip(from).ToList();
        }

        public static byte[] Frame(byte code, params byte[] payload)
        {
            var frame = new List<byte> { 0x02, code, (byte)payload.Length };
            frame.AddRange(payload);
            frame.Add((byte)frame.Sum(b => b));
            return frame.ToArray();
        }

        public void Send(byte code, params byte[] payload)
        {
            Device.Send(Frame(code, payload));
        }

        private void Written(byte[] data)
        {
            var received = new List<Tuple<byte, byte[]>>();
            lock (pending)
            {
                pending.AddRange(data);
                while (true)
                {
                    int start = pending.IndexOf(0x02);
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
                switch (frame.Item1)
                {
                    case 0x70: Send(0xF0, 0x01, 0x02, 0x20, 0x19, coreStatus); break;
                    case 0x71: coreStatus = 2; break;
                    case 0x75: coreStatus = 0; break;
                    case 0x20: Send(0x80, 0x00, 0x07, 0x20, 0x19, 2); break;
                    case 0x06: Send(0xFF, 0x00); break;
                    case 0x22: Send(0x82, GpiInputs); break;
                }
            }
        }
    }

    /// <summary>
    /// One console with its sync card, as the surface program joins them: the assigner, the
    /// physical model setting, the sync card manager and discovery, and the card found on the FTDI
    /// bus. No FTDI library is installed here, so the device detector does not run; the bed hands
    /// the card's device to discovery as the detector's callback does, on a console.
    /// </summary>
    internal static class SyncCardBed
    {
        public const string Serial = "SYNC-217";

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        public static SyncCardManager Manager;
        public static SyncCardDevice Device;
        public static readonly BlockingCollection<object> Events = new BlockingCollection<object>();
        public static int DetectedCount;

        private static readonly Lazy<bool> s_started = new Lazy<bool>(() =>
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            if (PhysicalModelSettingViewer.TheSettingsViewer == null)
            {
                // The program makes the physical model viewer at its start. 209's tests make the
                // one on the console's function, so this one watches a function of its own.
                var viewer = (PhysicalModelSettingViewer)FormatterServices.GetUninitializedObject(typeof(PhysicalModelSettingViewer));
                typeof(PhysicalModelSettingViewer).GetField("m_ModelFunctionViewerControl", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(viewer, new EnumSettingViewer<PhysicalModel>(
                        new NetworkFunctionId("ConsolePhysicalModel.217", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here),
                        EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.TempestPC)));
                typeof(PhysicalModelSettingViewer).GetField("sm_TheSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, viewer);
            }

            Manager = Singleton<SyncCardManager>.Instance;
            Manager.SyncCardDetected += (s, e) => Interlocked.Increment(ref DetectedCount);
            Manager.RawMidiDataArrived += (s, e) => Events.Add(e);
            Manager.GpiInputDataArrived += (s, e) => Events.Add(e);
            Manager.TimecodeDataArrived += (s, e) => Events.Add(e);

            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Device = new SyncCardDevice(Serial);
            Assert.True(new FtdiDeviceDetector().DetectDevices(out List<PriroraDeviceCommunication> devices));
            var communication = devices.Single(d => d.Identifier == Serial);

            var discovery = Singleton<Discovery>.Instance;
            discovery.Start();
            var platform = ProcessUtil.HardwarePlatform;
            ProcessUtil.SetHardwarePlatform(HardwarePlatform.TempestConsole);
            try
            {
                Call(discovery, "TryDiscoverCard", communication);
            }
            finally
            {
                ProcessUtil.SetHardwarePlatform(platform);
            }
            return true;
        });

        public static void Start()
        {
            Assert.True(s_started.Value);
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

        public static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>The payloads of the frames with this code that the host sent from position <paramref name="from"/> on.</summary>
        public static List<byte[]> Sent(int from, byte code)
        {
            return Device.Since(from).Where(f => f.Item1 == code).Select(f => f.Item2).ToList();
        }

        public static T Next<T>() where T : class
        {
            T found = null;
            WaitFor(() => (found = Events.ToArray().OfType<T>().LastOrDefault()) != null);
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
