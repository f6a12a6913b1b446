using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteZenbeniaVendor.Device;
using PRIRORA.DanteZenbeniaVendor.Implementation;
using PRIRORA.DanteZenbeniaVendor.Implementation.Messaging;
using PRIRORA.Tests.DanteDotNet;
using SolteRen;
using SolteRen.ConMon;
using Xunit;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;

namespace PRIRORA.Tests.DanteZenbeniaVendorDevice
{
    /// <summary>
    /// A Zenbenia device built by its gateway over a ConMon client of the Dante stand-in. The
    /// stand-in's devices send no messages, so a device's message arrives where the vendor message
    /// handler raises it.
    /// </summary>
    internal sealed class ZenbeniaBed : IDisposable, IMessageProcessor
    {
        /// <summary>
        /// One gateway, as in the program: each stays subscribed to the vendor message handler.
        /// </summary>
        public static readonly ZenbeniaConMonMessagingGateway Gateway = new ZenbeniaConMonMessagingGateway();

        private static int count;

        public readonly Client Client;
        public readonly DeviceId DeviceId;
        public readonly ZenbeniaConMonDevice Device;
        public readonly ConcurrentQueue<DeviceMessage> Processed = new ConcurrentQueue<DeviceMessage>();

        public ZenbeniaBed()
        {
            int n = Interlocked.Increment(ref count);
            DanteTestBed.Start();
            Client = new Client(new ClientConfig("zbd-client-" + n, VendorMessageHandlerCollection.Instance, null) { RequestLimit = 40 },
                DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime);
            Client.AutoConnect();
            DanteTestBed.WaitFor(() => Client.State == ClientState.Connected, "the client connected");

            DeviceId = NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0x38, 0, 0, 0, (byte)n });
            Device = (ZenbeniaConMonDevice)Gateway.BuildOnlineDevice(DeviceId, new DeviceConstructionArguments("Zbd-Device-" + n, Client));
            Device.SetMessageProcessor(this);
        }

        void IMessageProcessor.ProcessDeviceMessage(DeviceMessage message)
        {
            Processed.Enqueue(message);
        }

        // A device id as SolteRen builds one from a received message head (its native id).
        public static unsafe DeviceId NewDeviceId(byte[] nativeId)
        {
            var ctor = typeof(DeviceId).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();
            var method = new DynamicMethod("NewDeviceId", typeof(DeviceId), new[] { typeof(IntPtr) }, typeof(DeviceId).Module, true);
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Newobj, ctor);
            il.Emit(OpCodes.Ret);
            var newDeviceId = (Func<IntPtr, DeviceId>)method.CreateDelegate(typeof(Func<IntPtr, DeviceId>));
            fixed (byte* id = nativeId)
            {
                return newDeviceId((IntPtr)id);
            }
        }

        /// <summary>
        /// The device tells this message with one channel's settings.
        /// </summary>
        public void Tells(Constants.Command command, byte channel = 2)
        {
            var body = new DeviceMessage(1, new[] { new ChannelMessage(channel, ChannelMessage.ConvertGainValueToSend(12f), true, false) });
            var received = new DeviceMessageEventArgs(new MessageHeader(1, command), body, DeviceId, ChannelType.Control);
            typeof(MessageHandler).GetMethod("OnReceivedMessage", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(MessageHandler.Instance, new object[] { received });
        }

        /// <summary>
        /// Waits until no channel setting keeps the devices settling (one window for all devices).
        /// </summary>
        public void WaitUntilSettled()
        {
            DanteTestBed.WaitFor(() =>
            {
                int before = Processed.Count;
                Tells(Constants.Command.GetAllPre);
                return Processed.Count > before;
            }, "the devices settled");
        }

        public void Dispose()
        {
            Device.IsOnline = false;
            if (DeviceRegistry.Instance.GetDevices(DeviceId)?.Contains(Device) == true)
                Gateway.RemoveDevice(Device);
            Client.Disconnect();
            Client.Dispose();
        }
    }

    [Collection("Console")]
    public class ZenbeniaConMonDeviceTests
    {
        [Fact]
        public void TheGatewayForwardsADevicesStatusAndChannelSettingsToItsProcessor()
        {
            using (var bed = new ZenbeniaBed())
            {
                Assert.Contains(bed.Device, DeviceRegistry.Instance.GetDevices(bed.DeviceId));
                bed.WaitUntilSettled();
                int before = bed.Processed.Count;

                bed.Tells(Constants.Command.SetMicPre, 5);
                bed.Tells(Constants.Command.GetVer);

                Assert.Equal(before + 1, bed.Processed.Count);
                var channel = bed.Processed.Last().Channels.Single();
                Assert.Equal(5, channel.ChannelNumber);
                Assert.True(channel.Phantom);
                Assert.Equal(12f, ChannelMessage.ConvertReceivedGainValue(channel.Gain));
            }
        }

        [Fact]
        public void AChannelSettingSentToTheDeviceHoldsBackItsMessagesUntilItHasSettled()
        {
            using (var bed = new ZenbeniaBed())
            {
                bed.WaitUntilSettled();
                bed.Device.IsOnline = true;
                bed.Device.SendChannelSetCommand(1, ChannelMessage.ConvertGainValueToSend(6f), false, true);

                int before = bed.Processed.Count;
                bed.Tells(Constants.Command.GetAllPre);
                Assert.Equal(before, bed.Processed.Count);

                bed.WaitUntilSettled();
            }
        }
    }

    /// <summary>
    /// The rules the Zenbenia device's jobs rest on.
    /// </summary>
    [Collection("Console")]
    public class ZenbeniaConMonDeviceRuleTests
    {
        [Fact]
        public void BufferingLastsWhileATokenIsHeldAndATokenCountsOnce()
        {
            using (var bed = new ZenbeniaBed())
            {
                var token = new object();
                Assert.False(bed.Device.IsBuffering);
                Assert.True(bed.Device.StartBuffering(token));
                Assert.False(bed.Device.StartBuffering(token));
                Assert.True(bed.Device.IsBuffering);
                Assert.False(bed.Device.StopBuffering(new object()));
                Assert.True(bed.Device.StopBuffering(token));
                Assert.False(bed.Device.IsBuffering);
                Assert.False(bed.Device.StopBuffering(token));
            }
        }

        [Fact]
        public void AnOfflineDeviceIsSentNothingSoItsMessagesAreNotHeldBack()
        {
            using (var bed = new ZenbeniaBed())
            {
                bed.WaitUntilSettled();
                bed.Device.SendChannelSetCommand(1, 0, false, false);

                int before = bed.Processed.Count;
                bed.Tells(Constants.Command.GetAllPre);
                Assert.Equal(before + 1, bed.Processed.Count);
            }
        }

        [Fact]
        public void AMessageWithoutAProcessorOrForAnUnknownDeviceIsDropped()
        {
            using (var bed = new ZenbeniaBed())
            {
                bed.WaitUntilSettled();
                int before = bed.Processed.Count;
                bed.Device.SetMessageProcessor(null);
                bed.Tells(Constants.Command.GetAllPre);
                Assert.Equal(before, bed.Processed.Count);

                var unknown = new DeviceMessageEventArgs(new MessageHeader(1, Constants.Command.GetAllPre), new DeviceMessage(0, new ChannelMessage[0]),
                    ZenbeniaBed.NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0x38, 0xFF, 0xFF, 0xFF, 0xFF }), ChannelType.Control);
                typeof(MessageHandler).GetMethod("OnReceivedMessage", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(MessageHandler.Instance, new object[] { unknown });
                Assert.Null(DeviceRegistry.Instance.GetDevices(unknown.DeviceId));
            }
        }
    }
}
