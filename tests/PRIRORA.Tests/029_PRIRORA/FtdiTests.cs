using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FTD2XX_NET;
using PRIRORA.CmdInterp;
using PRIRORA.Communication.Ftdi;
using PRIRORA.TalbeVik;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;
using PRIRORA.ValdaRio;
using Xunit;
using LineControl = PRIRORA.ValdaRio.PriroraDeviceCommunication.LineControl;

namespace PRIRORA.Tests.CommunicationFtdi
{
    /// <summary>
    /// The FTDI devices are found and driven through the D2XX library's stand-in (stubs/FTD2XX_NET);
    /// each test attaches its own device to the stand-in bus. The console test shares the console
    /// with the other console tests.
    /// </summary>
    [Collection("Console")]
    public class FtdiTests
    {
        static FtdiTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private static PriroraDeviceCommunication Detect(string serial)
        {
            Assert.True(new FtdiDeviceDetector().DetectDevices(out List<PriroraDeviceCommunication> devices));
            return devices.Single(device => device.Identifier == serial);
        }

        [Fact]
        public void ADetectedDeviceIsOpenedAndAMessageGoesOutAndItsReplyComesIn()
        {
            var device = FtdiBus.Attach("FTDI029-FRAMES");
            device.Description = "FTDI test tile";
            device.OnHostWrite = written => device.Send(0xFF, written[1], 0, written[1]);
            var protocol = new PriroraDeviceProtocol(Detect("FTDI029-FRAMES"));

            Assert.Equal("FTDI test tile", protocol.DeviceCommunication.Description);
            Assert.True(protocol.Open());
            Assert.Equal(115200u, device.BaudRate);
            Assert.Equal(new byte[] { 8, 0, 0 }, new[] { device.WordLength, device.StopBits, device.Parity });

            var reply = protocol.SendMessageWaitForReply(0x21);
            Assert.NotNull(reply);
            Assert.Equal(0x21, reply.Code);
            RxMessage.Return(reply);
            Assert.Equal(new byte[] { 0xFF, 0x21, 0, 0x21 }, device.Written);

            Assert.True(protocol.Close());
            Assert.False(protocol.DeviceCommunication.IsOpen);
        }

        [Fact]
        public void EachSerialNumberKeepsOneCommunicationWhoseDescriptionFollowsTheDevice()
        {
            var device = FtdiBus.Attach("FTDI029-AGAIN");
            device.Description = "First description";
            var first = Detect("FTDI029-AGAIN");

            device.Description = "Second description";
            var second = Detect("FTDI029-AGAIN");

            Assert.Same(first, second);
            Assert.Equal("Second description", second.Description);
        }

        [Fact]
        public void LineSettingsTakeTheDriversCodesAndUnsupportedOnesAreRefused()
        {
            var device = FtdiBus.Attach("FTDI029-LINE");
            var communication = Detect("FTDI029-LINE");
            Assert.True(communication.OpenDevice());

            Assert.True(communication.SetDataCharacteristics(new LineControl(PriroraDeviceCommunication.StopBits.Two, PriroraDeviceCommunication.Parity.Mark, PriroraDeviceCommunication.WordLength.Seven)));
            Assert.Equal(new byte[] { 7, 2, 3 }, new[] { device.WordLength, device.StopBits, device.Parity });
            Assert.True(communication.SetFlowControl(new PriroraDeviceCommunication.FlowControl(PriroraDeviceCommunication.FlowControlType.RtsCts, 0x11, 0x13)));
            Assert.Equal(0x0100, device.FlowControl);
            Assert.True(communication.SetBaudRate(12345));
            Assert.Equal(115200u, device.BaudRate);
            Assert.Throws<NotSupportedException>(() => communication.SetDataCharacteristics(new LineControl(PriroraDeviceCommunication.StopBits.OneHalf, PriroraDeviceCommunication.Parity.None, PriroraDeviceCommunication.WordLength.Eight)));
            Assert.Throws<NotSupportedException>(() => communication.SetDataCharacteristics(new LineControl(PriroraDeviceCommunication.StopBits.One, PriroraDeviceCommunication.Parity.None, PriroraDeviceCommunication.WordLength.Six)));

            Assert.True(communication.CloseDevice());
        }

        [Fact]
        public void AnUnpluggedDeviceFailsItsTransfersAndCannotBeOpenedAgain()
        {
            var device = FtdiBus.Attach("FTDI029-UNPLUG");
            var communication = Detect("FTDI029-UNPLUG");
            Assert.True(communication.OpenDevice());

            device.Unplug();

            Assert.False(communication.SendBuffer(new byte[] { 1, 2 }, 2, out uint sent));
            Assert.Equal(0u, sent);
            Assert.False(communication.GetNumRxBytes(out uint waiting));
            Assert.True(communication.CloseDevice());
            Assert.False(communication.CloseDevice());
            Assert.False(communication.OpenDevice());
            Assert.False(communication.IsOpen);
        }

        [Fact]
        public void TheConsoleCountsTheDevicesAndOpensOneBySerialNumber()
        {
            FtdiBus.Attach("FTDI029-CONSOLE");
            var communication = Detect("FTDI029-CONSOLE");

            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("FTDI.GetNumDevices\nFTDI.OpenBySerial ftdi029-console\nFTDI.Active\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }

            Assert.Matches(@"Ftdi driver detected [1-9][0-9]* device\(s\)\.", output.ToString());
            Assert.True(communication.IsOpen);
            Assert.Matches(@"\[Serial:FTDI029-CONSOLE, .*\] is open True", output.ToString());
            Assert.True(communication.CloseDevice());
        }
    }
}
