using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FTD2XX_NET;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.Tests.DeviceManagement;
using PRIRORA.Tests.USBTiles;
using PRIRORA.USBTiles.Live;
using MessageCodes = PRIRORA.TempestSerialProtocol.MessageCodes;
using PRIRORA.UtilsLib;
using PRIRORA.ValdaRio;
using Xunit;

namespace PRIRORA.Tests.USBTilesLive
{
    /// <summary>
    /// The live console's tiles in a domain of their own: a process has one device manager, and other
    /// parts' tests make theirs (TileBed's) in the test domain. The console starts with no layout loaded
    /// and finds, over the FTDI stand-in, a channel tile (0x0101), an L300 master (0x0404), a control tile
    /// (0x0304) and a channel tile no layout holds (0x0109).
    /// </summary>
    public sealed class LiveConsole : MarshalByRefObject
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The console's tile manager; shows the tiles it made and those waiting for a layout.</summary>
        private sealed class Manager : LiveTileManager
        {
            // a restart with no tile remembered: the wait for tiles ends at once
            public Manager() : base(true) { }

            public List<PriroraDevice> Tiles => Devices();

            public int Pending => PendingDevices().Count;

            public List<int> MisconfiguredIds => MisconfiguredTiles().Select(m => m.Id).ToList();
        }

        /// <summary>A level that a strip's fader moves: keeps the values it is sent.</summary>
        private sealed class Level : RealAssignerFunction
        {
            public readonly List<double> Inputs = new List<double>();

            public Level(string name, int regular) : base(name, AssignerRegularity.PerStrip, regular, 0, DisplayAs.DisplayAsGain, 0, 0, 1) { }

            protected override void Input(ValueEventArgs e)
            {
                if (e is RealValueEventArgs real)
                    lock (Inputs) Inputs.Add(real.RealValue);
            }
        }

        private static readonly Lazy<LiveConsole> s_remote = new Lazy<LiveConsole>(() =>
        {
            var domain = AppDomain.CreateDomain("249 live console", null, AppDomain.CurrentDomain.SetupInformation);
            return (LiveConsole)domain.CreateInstanceAndUnwrap(typeof(LiveConsole).Assembly.FullName, typeof(LiveConsole).FullName);
        });

        public static LiveConsole Remote => s_remote.Value;

        private readonly Dictionary<string, FtdiDevice> m_buses = new Dictionary<string, FtdiDevice>();
        private readonly Manager m_manager;
        private readonly List<int> m_psuGood = new List<int>();
        private int m_functions;

        /// <summary>Runs in the console's domain: the program's start, as far as the tiles go.</summary>
        public LiveConsole()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            ProcessUtil.SetHardwarePlatform(HardwarePlatform.TempestConsole);
            new TestAssigner();
            File.Delete(Path.Combine(SystemFilePaths.ConfigFileDir, "TileConfiguration.xml"));

            // the power supplies' status functions, which the tile chosen to report them is assigned to
            for (int psu = 0; psu < 2; psu++)
            {
                int number = psu;
                var function = new PsuStatusAssignerFunction("PsuPowerStatus", AssignerRegularity.PerConsole, 0, psu, allowSwitchInput: true);
                function.SetPsuValidity(true);
                function.OnPsuGood += (s, e) => { lock (m_psuGood) m_psuGood.Add(number); };
            }

            Attach("TILEMGR-LIVE-CHAN", 0x0101);
            Attach("TILEMGR-LIVE-MASTER", 0x0404);
            Attach("TILEMGR-LIVE-CONTROL", 0x0304);
            Attach("TILEMGR-LIVE-STRAY", 0x0109);

            m_manager = new Manager();
            PriroraDeviceDetector.SetDetectionInterval(10);
            PriroraDeviceDetector.SetNumberOfDetectionAttempts(1);
            PriroraDeviceDetector.RegisterDeviceDetector(new TileManagerTestDetector());
            m_manager.StartManaging();
            PriroraDeviceDetector.StartDetection();
            // each tile is opened, let settle for a second and identified in turn
            var opening = System.Diagnostics.Stopwatch.StartNew();
            while (m_manager.Pending < 4 && opening.ElapsedMilliseconds < 30000)
                System.Threading.Thread.Sleep(10);
            Assert.Equal(4, m_manager.Pending);
            m_manager.WaitForTilesToBeFound();
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>A tile on the bus that also answers the software version request (code 3).</summary>
        private void Attach(string serial, int tileId)
        {
            var bus = TileBed.Attach(serial, tileId: new[] { (byte)tileId, (byte)(tileId >> 8) });
            var identification = bus.OnHostWrite;
            bus.OnHostWrite = written =>
            {
                if (written.Length > 1 && written[0] == 0xFF && written[1] == 3)
                    bus.Send(TileBed.Frame(3, Encoding.ASCII.GetBytes("1.0\0")));
                else
                    identification(written);
            };
            m_buses[serial] = bus;
        }

        private List<Tuple<byte, byte[]>> Frames(string serial, byte code) => TileBed.Frames(m_buses[serial]).Where(f => f.Item1 == code).ToList();

        private PriroraDevice Tile(string serial) => m_manager.Tiles.Single(t => t.Serial == serial);

        /// <summary>Each tile made: serial, class and type.</summary>
        public string[] TilesMade() =>
            m_manager.Tiles.Select(t => t.Serial + " " + t.GetType().Name + " " + ((PRIRORA.USBTiles.Tile)t).TileType).OrderBy(s => s).ToArray();

        public int[] MisconfiguredIds() => m_manager.MisconfiguredIds.ToArray();

        public string[] LayoutFiles() =>
            Directory.GetFiles(SystemFilePaths.ConfigFileDir, "HardwareConfiguration_*.xml").Select(Path.GetFileName).ToArray();

        /// <summary>
        /// Sets a brightness (percent) through the manager's control of that name; gives the bodies of the
        /// messages with the code that the tile then got, once there are as many as asked for.
        /// </summary>
        public byte[][] SetBrightness(string controlName, double percent, string serial, byte code, int messages = 1)
        {
            int sent = Frames(serial, code).Count;
            var function = new ReadonlyRealAssignerFunction("Brightness.Test" + ++m_functions, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsPercent, percent, 0, 100);
            Assigner.TheAssigner.AssignByName(controlName, AssignerRegularity.PerConsole, 0, 0, function);
            TileBed.WaitUntil(() => Frames(serial, code).Count >= sent + messages);
            return Frames(serial, code).Skip(sent).Select(f => f.Item2).ToArray();
        }

        /// <summary>Presses the control tile's first power supply switch (61); gives the supplies reported good.</summary>
        public int[] PressPowerSwitch()
        {
            m_buses["TILEMGR-LIVE-CONTROL"].Send(TileBed.Frame(0x22, 61, 0, 1));
            TileBed.WaitUntil(() => { lock (m_psuGood) return m_psuGood.Count > 0; });
            lock (m_psuGood) return m_psuGood.ToArray();
        }

        /// <summary>
        /// Assigns a toggle to the channel tile's first strip select switch (strips of bay 1 count from
        /// 13) and presses switch 3; gives the toggle's state, as a control watching it is shown, before
        /// and after.
        /// </summary>
        public LedStatus PressFirstStripSelect(out LedStatus before)
        {
            var toggle = new ToggleSwitchFunction("Select.Test", AssignerRegularity.PerStrip, 13, 0);
            var watcher = new EventAssignerControl("Select.Watcher", AssignerRegularity.PerStrip, 13, 0);
            var shown = new List<LedStatus>();
            watcher.DisplayChanged += (s, e) => { lock (shown) shown.Add(((LedValueEventArgs)e).LedStatus); };
            Assigner.TheAssigner.AssignById(watcher, toggle.Id);
            Assigner.TheAssigner.AssignByName("ChanTile.Strip.SelectSwitch", AssignerRegularity.PerStrip, 13, 0, toggle);
            lock (shown) before = shown.Last();
            m_buses["TILEMGR-LIVE-CHAN"].Send(TileBed.Frame(0x22, 3, 0, 1));
            m_buses["TILEMGR-LIVE-CHAN"].Send(TileBed.Frame(0x22, 3, 0, 0));
            TileBed.WaitUntil(() => { lock (shown) return shown.Last() == LedStatus.On; });
            lock (shown) return shown.Last();
        }

        /// <summary>
        /// Assigns a level to the channel tile's first strip fader and moves the fader by hand to the middle
        /// of its travel (a touch, then a position report); gives the values the level was sent.
        /// </summary>
        public double[] MoveFirstStripFader()
        {
            var level = new Level("Fader.Test", 13);
            Assigner.TheAssigner.AssignByName("ChanTile.Strip.Fader.Position", AssignerRegularity.PerStrip, 13, 0, level);
            int middle = FaderController.MaxFaderPosition / 2;
            m_buses["TILEMGR-LIVE-CHAN"].Send(TileBed.Frame(0x21, 0, 1));
            m_buses["TILEMGR-LIVE-CHAN"].Send(TileBed.Frame(0x20, 0, (byte)middle, (byte)(middle >> 8)));
            TileBed.WaitUntil(() => { lock (level.Inputs) return level.Inputs.Count > 0; });
            lock (level.Inputs) return level.Inputs.ToArray();
        }

        /// <summary>
        /// Shows the first strip's DSP as deallocated (a toggle that is on, assigned to the strip display's
        /// control); gives the bodies of the pages then sent to LCD 0 (display, page, a byte per column).
        /// </summary>
        public byte[][] DeallocateFirstStrip()
        {
            int sent = Frames("TILEMGR-LIVE-CHAN", MessageCodes.USB_SET_BITMAP_DISPLAY).Count;
            var deallocated = new ToggleSwitchFunction("Deallocated.Test", AssignerRegularity.PerStrip, 13, 0, initialState: true);
            Assigner.TheAssigner.AssignByName("ChanTile.Strip.BitmapDisplay.DSPDeallocated", AssignerRegularity.PerStrip, 13, 0, deallocated);
            Func<byte[][]> pages = () => Frames("TILEMGR-LIVE-CHAN", MessageCodes.USB_SET_BITMAP_DISPLAY).Skip(sent).Select(f => f.Item2).Where(b => b[0] == 0).ToArray();
            TileBed.WaitUntil(() => pages().Any(page => page[1] == 1));
            return pages();
        }

        /// <summary>
        /// Puts the master tile in configuration mode and turns encoder 0 by the delta (a 6-bit two's
        /// complement byte); gives the contrast (display, contrast) last sent once it left 128.
        /// </summary>
        public byte[] TurnContrastEncoder(byte delta)
        {
            var tile = Tile("TILEMGR-LIVE-MASTER");
            int sent = Frames("TILEMGR-LIVE-MASTER", 45).Count;
            tile.SetConfigurationMode(true);
            m_buses["TILEMGR-LIVE-MASTER"].Send(TileBed.Frame(0x24, 0, delta));
            TileBed.WaitUntil(() => Frames("TILEMGR-LIVE-MASTER", 45).Skip(sent).Any(f => f.Item2[1] != 128));
            tile.SetConfigurationMode(false);
            return Frames("TILEMGR-LIVE-MASTER", 45).Last().Item2;
        }
    }

    [Collection("ConsoleHardwareConfig")]
    public class LiveTileManagerTests
    {
        private static LiveConsole Console => LiveConsole.Remote;

        [Fact]
        public void TilesFoundBeforeAnyLayoutGiveTheModelWhoseLayoutIsWrittenAndTheLiveTilesAreMade()
        {
            // an L300 master without an Lx50 control tile: the L300's layout
            Assert.Contains("HardwareConfiguration_L300.xml", Console.LayoutFiles());
            Assert.Equal(new[]
            {
                "TILEMGR-LIVE-CHAN ChanTile LiveChannel",
                // the layout holds no control tile: the first one found is made all the same
                "TILEMGR-LIVE-CONTROL ControlTile LiveControl",
                "TILEMGR-LIVE-MASTER MasterTile L300Master",
            }, Console.TilesMade());
            // a channel tile needs its bay from the layout
            Assert.Equal(new[] { 0x0109 }, Console.MisconfiguredIds());
        }

        [Fact]
        public void TheLightsBrightnessDrivesTheStripLightsOfTheTilesThatHaveThem()
        {
            // 50 % of 4095, on the control tile's two DACs (0 and 1) and the master's one after its faders (2)
            var control = Console.SetBrightness("LightsBrightnessCtrl", 50, "TILEMGR-LIVE-CONTROL", 0x1E, messages: 2);
            Assert.Contains(new byte[] { 0, 0x00, 0x08 }, control);
            Assert.Contains(new byte[] { 1, 0x00, 0x08 }, control);
            Assert.Contains(new byte[] { 2, 0x00, 0x08 }, Console.SetBrightness("LightsBrightnessCtrl", 50, "TILEMGR-LIVE-MASTER", 0x1E));
        }

        [Fact]
        public void TheSurfaceBrightnessSetsEachTileScaledAndNoDarkerThanItsFloor()
        {
            // 50 %: 66 of 132, the button colours scaled red 0.8, green 1, blue 0.88
            Assert.Contains(new byte[] { 53, 0, 66, 0, 58, 0 }, Console.SetBrightness("SurfaceBrightnessCtrl", 50, "TILEMGR-LIVE-CHAN", 23));

            // 1 %: 1 of 132, raised to the buttons' floor of 3 and the mono LEDs' of 5
            Assert.Contains(new byte[] { 2, 0, 3, 0, 3, 0 }, Console.SetBrightness("SurfaceBrightnessCtrl", 1, "TILEMGR-LIVE-MASTER", 23));
            Assert.Contains(new byte[] { 5, 0 }, Console.SetBrightness("SurfaceBrightnessCtrl", 1, "TILEMGR-LIVE-MASTER", 20));
        }

        [Fact]
        public void TheControlTileReportsThePowerSuppliesThroughItsStatusSwitches()
        {
            Assert.Equal(new[] { 0 }, Console.PressPowerSwitch());
        }

        [Fact]
        public void AStripSwitchOfTheChannelTileWorksItsFunctionAndLightsItsLed()
        {
            Assert.Equal(LedStatus.On, Console.PressFirstStripSelect(out LedStatus before));
            Assert.Equal(LedStatus.Off, before);
        }

        [Fact]
        public void AStripFaderMovedByHandMovesItsFunction()
        {
            double moved = Assert.Single(Console.MoveFirstStripFader());

            Assert.InRange(moved, 0.01, 0.99);
        }

        [Fact]
        public void AStripLcdShowsItsPathsDspDeallocatedAsTheHatching()
        {
            var pages = Console.DeallocateFirstStrip();

            // the hatching is drawn behind the path name, from row 7 down
            Assert.Contains(pages, page => page[1] == 1 && page.Skip(2).Any(column => column != 0));
        }

        [Fact]
        public void InConfigurationModeTheFirstEncoderStepsTheSelectedLcdsContrast()
        {
            // 62 is -2 as six bits: the master's only LCD goes from 128 to 126 and is sent to the tile
            Assert.Equal(new byte[] { 0, 126 }, Console.TurnContrastEncoder(62));
        }
    }
}
