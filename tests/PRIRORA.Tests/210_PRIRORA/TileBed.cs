using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.Communication.Ftdi;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;
using PRIRORA.ValdaRio;
using Xunit;

namespace PRIRORA.Tests.DeviceManagement
{
    /// <summary>
    /// A tile on the FTDI stand-in's bus, found by the FTDI detector and spoken to through the
    /// device protocol: the tile answers the identification requests (code 1 with its serial code,
    /// 2 with its hardware version words, 5 with its init flags) and records every frame the host
    /// sends it (start byte, code, length, body, checksum).
    /// </summary>
    internal static class TileBed
    {
        /// <summary>The device manager a tile is made under: one per process, as in the program.</summary>
        private sealed class TestDeviceManager : PriroraDeviceManager
        {
            public TestDeviceManager() : base(100, false) { }

            protected override void RegisterForDevices() { }

            public void Add(PriroraDevice device) => AddDevice(device);
        }

        private static readonly Lazy<PriroraDeviceManager> s_manager = new Lazy<PriroraDeviceManager>(() =>
        {
            _ = Surface.TheAssigner;
            return PriroraDeviceManager.Instance ?? new TestDeviceManager();
        });

        static TileBed()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        public static PriroraDeviceManager Manager => s_manager.Value;

        /// <summary>Puts a tile in the manager's device list, as a tile manager does with each tile it makes.</summary>
        public static void Add(PriroraDevice device) => ((TestDeviceManager)Manager).Add(device);

        public static byte[] Frame(byte code, params byte[] body)
        {
            var frame = new List<byte> { 0xFF, code, (byte)body.Length };
            frame.AddRange(body);
            frame.Add((byte)frame.Skip(1).Sum(b => b));
            return frame.ToArray();
        }

        /// <summary>The frames the host has written to the tile, as code and body.</summary>
        public static List<Tuple<byte, byte[]>> Frames(FtdiDevice tile)
        {
            var written = tile.Written;
            var frames = new List<Tuple<byte, byte[]>>();
            for (int i = 0; i + 2 < written.Length; i++)
            {
                if (written[i] != 0xFF)
                    continue;
                int length = written[i + 2];
                if (i + 3 + length >= written.Length)
                    break;
                frames.Add(Tuple.Create(written[i + 1], written.Skip(i + 3).Take(length).ToArray()));
                i += 3 + length;
            }
            return frames;
        }

        public static FtdiDevice Attach(string serial, ushort serialCode = 0x1234, byte[] tileId = null, byte initFlags = 0)
        {
            var tile = FtdiBus.Attach(serial);
            tile.Description = "PRIRORA USB TILE";
            tile.OnHostWrite = written =>
            {
                if (written.Length < 2 || written[0] != 0xFF)
                    return;
                switch (written[1])
                {
                    case 1: tile.Send(Frame(1, (byte)serialCode, (byte)(serialCode >> 8))); break;
                    case 2: tile.Send(Frame(2, tileId ?? new byte[] { 0x12, 0x00, 0x00, 0x03 })); break;
                    case 5: tile.Send(Frame(5, initFlags)); break;
                }
            };
            return tile;
        }

        public static PriroraDeviceProtocol Open(string serial)
        {
            Assert.True(new FtdiDeviceDetector().DetectDevices(out List<PriroraDeviceCommunication> devices));
            var protocol = new PriroraDeviceProtocol(devices.Single(device => device.Identifier == serial));
            Assert.True(protocol.Open());
            return protocol;
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 10000) return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }

    /// <summary>
    /// A tile type with a mono LED (number 3) and a fader drive (number 1); the tile types
    /// themselves come with the tile parts (248, 249).
    /// </summary>
    internal sealed class TestTile : PriroraDevice
    {
        public readonly MonoLed Led;
        public readonly FaderPositionOutput Fader;

        private readonly TileType m_tileType;

        public TestTile(int tileId, TileType tileType = TileType.Unknown) : base(tileId, TileBed.Manager)
        {
            m_tileType = tileType;
            Led = new MonoLed(this, 3);
            Fader = new FaderPositionOutput(this, 1);
        }

        protected override void FillTileValueEventArgs(TileValueEventArgs tvea)
        {
            base.FillTileValueEventArgs(tvea);
            tvea.TileType = m_tileType;
        }

        protected override uint GetHardwareVersion(PriroraDeviceProtocol priroraDeviceConnection) => 1;
        public override void Resend() => Led.Resend();
        public override void SetSurfaceIntensityPercentages(double surfaceIntensityPercentage) { }
        protected override SortedDictionary<byte, uint> GetSoftwareVersion(PriroraDeviceProtocol priroraDeviceConnection) => new SortedDictionary<byte, uint> { { 0, 1 } };
        protected override SortedDictionary<byte, uint> GetFirmwareVersions() => new SortedDictionary<byte, uint> { { 0, 1 } };
        protected override string FirmwareVersionSearchKey => "version ";
        protected override bool TryGetTileFirmwareFilename(byte moduleIndex, out string firmwareFilename) { firmwareFilename = null; return false; }
        protected override List<byte> FirmwareModuleIndexes => new List<byte> { 0 };
        protected override bool ModuleIndexIsMainModule(byte moduleIndex) => moduleIndex == 0;
        public override string FirmwareUpdateName => "Test tile";
        protected override bool PrepareTileForFirmwareUpdate(PriroraDeviceProtocol priroraDeviceConnection, byte moduleIndex) => false;
        protected override void TransmitFirmwareDataToDevice(PriroraDeviceProtocol priroraDeviceConnection, byte[] firmwareData) { }
        protected override byte[] GetFirmwareDataFromFirmwareFile(byte[] firmwareData) => firmwareData;
        protected override uint ToVersionNumber(string versionString) => 0;
        protected override bool HandleErrorCodeEvent(RxMessage tileRxMessage, ushort errorCode) => false;
    }
}
