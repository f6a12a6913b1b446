using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.DanteBrineLinVendor.Implementation;
using PRIRORA.DanteBrineLinVendor.Implementation.Messaging;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Tests.DanteDotNet;
using SolteRen;
using SolteRen.ConMon;
using Xunit;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;
using MessageEventArgs = PRIRORA.DanteBrineLinVendor.Implementation.MessageEventArgs;

namespace PRIRORA.Tests.DanteBrineLinVendorDevice
{
    /// <summary>
    /// A BrineLin unit built by its gateway over a ConMon client of the Dante stand-in. The
    /// stand-in's devices send no messages, so a unit's message arrives where the vendor message
    /// handler raises it.
    /// </summary>
    internal sealed class BrineLinBed : IDisposable, IMessageProcessor
    {
        /// <summary>
        /// One gateway, as in the program: each stays subscribed to the vendor message handler.
        /// </summary>
        public static readonly BrineLinConMonMessagingGateway Gateway = new BrineLinConMonMessagingGateway();

        private static int count;

        public readonly Client Client;
        public readonly DeviceId DeviceId;
        public readonly BrineLinConMonDevice Device;
        public readonly ConcurrentQueue<UnitChangeMessage> Changes = new ConcurrentQueue<UnitChangeMessage>();

        public BrineLinBed()
        {
            int n = Interlocked.Increment(ref count);
            DanteTestBed.Start();
            Client = new Client(new ClientConfig("bld-client-" + n, VendorMessageHandlerCollection.Instance, null) { RequestLimit = 40 },
                DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime);
            Client.AutoConnect();
            DanteTestBed.WaitFor(() => Client.State == ClientState.Connected, "the client connected");

            DeviceId = NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0x45, 0, 0, 0, (byte)n });
            Device = (BrineLinConMonDevice)Gateway.BuildOnlineDevice(DeviceId, new DeviceConstructionArguments("Bld-Unit-" + n, Client));
            Device.SetMessageProcessor(this);
        }

        void IMessageProcessor.ProcessUnitChangeMessage(UnitChangeMessage message)
        {
            Changes.Enqueue(message);
        }

        void IMessageProcessor.ProcessCommandMessage(CommandMessage message)
        {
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
        /// The unit tells a message of this type, its header as the parser reads it from the wire.
        /// </summary>
        public void Tells(Constants.Type type, DeviceId deviceId = null)
        {
            var header = (MessageHeader)Activator.CreateInstance(typeof(MessageHeader), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { 216u, type, Constants.Unit.Mp8R, 7u }, null);
            var received = type == Constants.Type.UnitChange
                ? new UnitChangeMessageEventArgs(header, default(UnitChangeMessage), deviceId ?? DeviceId, ChannelType.Control)
                : new MessageEventArgs(header, deviceId ?? DeviceId, ChannelType.Control);
            typeof(MessageHandler).GetMethod("OnReceivedMessage", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(MessageHandler.Instance, new object[] { received });
        }

        /// <summary>
        /// Waits until no command keeps the units waiting for their state (one wait for all units).
        /// </summary>
        public void WaitUntilSettled()
        {
            DanteTestBed.WaitFor(() =>
            {
                int before = Changes.Count;
                Tells(Constants.Type.UnitChange);
                return Changes.Count > before;
            }, "the units settled");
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
    public class BrineLinConMonDeviceTests
    {
        [Fact]
        public void TheGatewayForwardsAUnitsChangesToItsProcessor()
        {
            using (var bed = new BrineLinBed())
            {
                Assert.Contains(bed.Device, DeviceRegistry.Instance.GetDevices(bed.DeviceId));
                bed.WaitUntilSettled();
                int before = bed.Changes.Count;

                bed.Tells(Constants.Type.UnitChange);
                bed.Tells(Constants.Type.Command);

                Assert.Equal(before + 1, bed.Changes.Count);
            }
        }

        [Fact]
        public void ACommandSentToTheUnitHoldsBackItsChangesUntilItsStateIsAskedForAgain()
        {
            using (var bed = new BrineLinBed())
            {
                bed.WaitUntilSettled();
                bed.Device.IsOnline = true;
                bed.Device.SendChannelCommand(Constants.Command.SetChannelPhantom, 3, 1);

                int before = bed.Changes.Count;
                bed.Tells(Constants.Type.UnitChange);
                Assert.Equal(before, bed.Changes.Count);

                bed.WaitUntilSettled();
            }
        }
    }

    /// <summary>
    /// The rules the BrineLin unit's jobs rest on.
    /// </summary>
    [Collection("Console")]
    public class BrineLinConMonDeviceRuleTests
    {
        [Fact]
        public void BufferingLastsWhileATokenIsHeldAndATokenCountsOnce()
        {
            using (var bed = new BrineLinBed())
            {
                var token = new object();
                Assert.True(bed.Device.StartBuffering(token));
                Assert.False(bed.Device.StartBuffering(token));
                Assert.True(bed.Device.IsBuffering);
                Assert.False(bed.Device.StopBuffering(new object()));
                Assert.True(bed.Device.StopBuffering(token));
                Assert.False(bed.Device.IsBuffering);
            }
        }

        [Fact]
        public void AnOfflineUnitIsSentNoCommandsSoItsChangesAreNotHeldBack()
        {
            using (var bed = new BrineLinBed())
            {
                bed.WaitUntilSettled();
                bed.Device.SendDeviceAction(Constants.Command.ClearOvers);
                bed.Device.SendDeviceCommand(Constants.Command.SetTrimHeadroom, -2);

                int before = bed.Changes.Count;
                bed.Tells(Constants.Type.UnitChange);
                Assert.Equal(before + 1, bed.Changes.Count);
            }
        }

        [Fact]
        public void AChangeForAnUnknownUnitIsDropped()
        {
            using (var bed = new BrineLinBed())
            {
                bed.WaitUntilSettled();
                int before = bed.Changes.Count;
                bed.Tells(Constants.Type.UnitChange, BrineLinBed.NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0x45, 0xFF, 0xFF, 0xFF, 0xFF }));
                Assert.Equal(before, bed.Changes.Count);
            }
        }
    }
}
