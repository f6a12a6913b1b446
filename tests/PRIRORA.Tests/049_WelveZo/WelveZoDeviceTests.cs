using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Ownership;
using SolteRen;
using SolteRen.ConMon;
using Xunit;
using BrowsingDevice = SolteRen.Browsing.Device;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;
using ConMonRegistry = PRIRORA.DanteDotNet.ConMon.DeviceRegistry;
using VendorMessageHandlerCollection = PRIRORA.DanteDotNet.ConMon.VendorMessageHandlerCollection;
using Result = PRIRORA.WelveZo.Implementation.Operations.Result;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.Tests.WelveZoDevice
{
    /// <summary>
    /// A component of a device as the program's parameters build them: it keeps what the device
    /// last told it.
    /// </summary>
    internal sealed class TestComponent : RenraTroDeviceComponent
    {
        public readonly ConcurrentQueue<object> Received = new ConcurrentQueue<object>();

        public TestComponent(ParameterId parameterId, uint channel)
            : base(new ComponentId(parameterId, channel), VersioningExtensions.GetVersionedActionHistories<ParameterId>()[parameterId])
        {
        }

        protected override bool HandleLastReceivedStateChanged(object lastReceivedState, bool isStateFromBulkStatus)
        {
            Received.Enqueue(lastReceivedState);
            return true;
        }
    }

    /// <summary>
    /// A PRIRORA device built by the messaging gateway over a ConMon client of the Dante
    /// stand-in. The stand-in's devices send no messages, so what a device tells arrives where the
    /// WelveZo message handler raises it, after the message has been composed and decoded by 052.
    /// </summary>
    internal sealed class DeviceBed : IDisposable
    {
        public static readonly CommsContract Contract = new CommsContract(ProtocolVersions.VersionOneDotFour, ProtocolVersions.VersionOne);

        private static int count;

        public readonly Client Client;
        /// <summary>
        /// One gateway, as in the program: each gateway stays subscribed to the message handler.
        /// </summary>
        public static readonly RenraTroMessagingGateway Gateway = new RenraTroMessagingGateway();
        public readonly DeviceId DeviceId;
        public readonly RenraTroDevice Device;
        public readonly TestComponent MicGain = new TestComponent(ParameterId.MicGain, 1);
        public readonly TestComponent Phantom = new TestComponent(ParameterId.PhantomPowerState, 1);

        public DeviceBed(bool compose = true, DeviceId deviceId = null)
        {
            int n = Interlocked.Increment(ref count);
            DanteTestBed.Start();
            Client = new Client(new ClientConfig("wzd-client-" + n, VendorMessageHandlerCollection.Instance, null) { RequestLimit = 40 },
                DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime);
            Client.AutoConnect();
            DanteTestBed.WaitFor(() => Client.State == ClientState.Connected, "the client connected");

            DeviceId = deviceId ?? NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0x49, 0, 0, 0, (byte)n });
            var arguments = new PriroraDeviceConstructionArguments("Wzd-Device-" + n, Client, new HashSet<Version> { ProtocolVersions.VersionOne });
            Device = (RenraTroDevice)Gateway.BuildOnlineDevice(DeviceId, arguments);
            if (compose)
            {
                Device.Compose(new Dictionary<ComponentId, RenraTroDeviceComponent> { { MicGain.Id, MicGain }, { Phantom.Id, Phantom } });
            }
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
        /// The device tells an update of these states (parameter, channel, value word) under this
        /// contract, as the device writes it, and the WelveZo decoder reads it. After a bulk status
        /// marker a device writes each parameter with its id and size only.
        /// </summary>
        public void Tells(CommsContract contract, bool bulkStatus, params uint[][] states)
        {
            var words = new List<uint> { Word(contract.ProtocolVersion), Word(contract.DeviceContractVersion), 0u, 0u, 0u, 3u };
            if (bulkStatus)
                words.AddRange(new[] { (uint)ParameterId.BulkStatus, 0u, 0u, 0u });
            foreach (var state in states)
            {
                var data = new[] { state[1], state[2], (uint)ResultCode.Ok };
                words.AddRange(bulkStatus ? new[] { state[0], 3u } : new[] { state[0], 0u, 3u, Checksum(data) });
                words.AddRange(data);
            }
            var payload = new MessagePayload(words.SelectMany(w => Enumerable.Reverse(BitConverter.GetBytes(w))).ToArray());

            var decoderType = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.MessageDecoder");
            var decoder = decoderType.GetProperty("Instance").GetValue(null);
            var decode = decoderType.GetMethod("Decode", new[] { typeof(MessagePayload), typeof(DeviceId), typeof(ChannelType), typeof(ChannelDirection) });
            Raise((Instruction)decode.Invoke(decoder, new object[] { payload, DeviceId, ChannelType.Control, ChannelDirection.TX }), ChannelDirection.TX);
        }

        public static uint[] State(ParameterId parameterId, uint channel, float value)
        {
            return new[] { (uint)parameterId, channel, BitConverter.ToUInt32(BitConverter.GetBytes(value), 0) };
        }

        public static uint[] State(ParameterId parameterId, uint channel, bool value)
        {
            return new[] { (uint)parameterId, channel, value ? 1u : 0u };
        }

        private static uint Word(Version version)
        {
            return (uint)version.Major << 16 | version.Minor;
        }

        private static uint Checksum(params uint[] words)
        {
            long sum = 0;
            foreach (var word in words)
            {
                sum = ((sum >> 1) + ((sum & 1) << 31) + word) & 0xFFFFFFFF;
            }
            return (uint)sum;
        }

        public static void Raise(Instruction instruction, ChannelDirection direction)
        {
            typeof(MessageHandler).GetMethod("OnReceivedInstruction", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(MessageHandler.Instance, new object[] { new InstructionEventArgs(instruction, ChannelType.Control, direction) });
        }

        /// <summary>
        /// The device online, its contract agreed and its states known from a bulk status.
        /// </summary>
        public void Validate()
        {
            Device.IsOnline = true;
            Tells(Contract, true, State(ParameterId.MicGain, 1, 12f), State(ParameterId.PhantomPowerState, 1, false));
            DanteTestBed.WaitFor(() => Device.State.IsValid, "the device valid");
        }

        public void Dispose()
        {
            Device.IsOnline = false;
            if (ConMonRegistry.Instance.GetDevices(DeviceId)?.Contains(Device) == true)
                Gateway.RemoveDevice(Device);
            Client.Disconnect();
            Client.Dispose();
        }
    }

    /// <summary>
    /// What the ConMon clients hand to the Dante library, as their trace tells it.
    /// </summary>
    internal sealed class HandedToTheLibrary : System.Diagnostics.TraceListener
    {
        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private readonly System.Diagnostics.TraceSource trace = global::SolteRen.ConMon.Client.Trace;
        private readonly System.Diagnostics.SourceLevels level;

        public HandedToTheLibrary()
        {
            level = trace.Switch.Level;
            trace.Listeners.Add(this);
            trace.Switch.Level = System.Diagnostics.SourceLevels.Verbose;
        }

        public bool Any(string fragment) => lines.Any(line => line.Contains(fragment));

        public override void TraceEvent(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, string format, params object[] args)
        {
            lines.Enqueue(args == null ? format : string.Format(format, args));
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            lines.Enqueue(message);
        }

        protected override void Dispose(bool disposing)
        {
            trace.Listeners.Remove(this);
            trace.Switch.Level = level;
            base.Dispose(disposing);
        }
    }

    [Collection("Console")]
    public class RenraTroDeviceTests
    {
        [Fact]
        public void TheGatewayBuildsADeviceThatTheRegistriesListUntilItIsRemoved()
        {
            using (var bed = new DeviceBed(compose: false))
            {
                Assert.Equal(new[] { bed.Device }, DeviceRegistry.PublicInstance.GetDevices(bed.DeviceId));
                Assert.Contains(bed.Device, DeviceRegistry.PublicInstance.AllDevices);
                Assert.Contains(bed.Device, ConMonRegistry.Instance.GetDevices(bed.DeviceId));

                DeviceBed.Gateway.RemoveDevice(bed.Device);
                Assert.Null(DeviceRegistry.PublicInstance.GetDevices(bed.DeviceId));
                Assert.DoesNotContain(bed.Device, DeviceRegistry.PublicInstance.AllDevices);
                DeviceBed.Gateway.BuildOnlineDevice(bed.DeviceId, new PriroraDeviceConstructionArguments("Wzd-Again", bed.Client, new HashSet<Version>()));
                var again = DeviceRegistry.PublicInstance.GetDevices(bed.DeviceId).Single();
                DeviceBed.Gateway.RemoveDevice(again);
            }
        }

        [Fact]
        public void ADeviceThatChangesItsIdIsListedUnderItsNewIdOnly()
        {
            using (var bed = new DeviceBed(compose: false))
            {
                var newId = DeviceBed.NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0x49, 0xFE, 0, 0, 1 });
                bed.Device.ApplyDeviceId(newId);
                Assert.Equal(new[] { bed.Device }, DeviceRegistry.PublicInstance.GetDevices(newId));
                Assert.Null(DeviceRegistry.PublicInstance.GetDevices(bed.DeviceId));

                DeviceBed.Gateway.RemoveDevice(bed.Device);
                Assert.Null(DeviceRegistry.PublicInstance.GetDevices(newId));
                Assert.DoesNotContain(bed.Device, DeviceRegistry.PublicInstance.AllDevices);
            }
        }

        [Fact]
        public void ABulkStatusAgreesTheContractAndValidatesTheDeviceAndItsComponents()
        {
            using (var bed = new DeviceBed())
            {
                var validated = new ConcurrentQueue<RenraTroDevice>();
                EventHandler<RenraTroDeviceEventArgs> onValidated = (sender, e) => validated.Enqueue(e.RenraTroDevice);
                DeviceBed.Gateway.DeviceValidationStateChanged += onValidated;

                bed.Validate();

                Assert.Equal(AgreementStatus.Agreed, bed.Device.CommsContractNegotiator.AgreementStatus);
                Assert.True(bed.MicGain.IsContractuallyValid);
                Assert.Equal(ProtocolVersions.VersionOne, bed.Device.ComponentLookup.ValidatedDeviceContractVersion);
                Assert.Equal(new object[] { 12f }, bed.MicGain.Received);
                Assert.True(bed.MicGain.GetLastReceivedState(out float gain) && gain == 12f);
                Assert.True(bed.Device.Synchroniser.IsSynchronised);
                Assert.Equal(new[] { bed.Device }, validated);
                DeviceBed.Gateway.DeviceValidationStateChanged -= onValidated;
            }
        }

        [Fact]
        public void ARequestedStateWaitsWhileTheDeviceBuffersAndGoesOutWhenBufferingStops()
        {
            uint timeout = TxManagerController.GetAutoValidateTimeout();
            TxManagerController.SetAutoValidateTimeout(50);
            using (var bed = new DeviceBed())
            {
                DanteNetwork.AddDevice(bed.Device.Name);
                try
                {
                    bed.Validate();
                    var token = new object();
                    Assert.True(bed.Device.StartBuffering(token));
                    Assert.False(bed.Device.StartBuffering(token));
                    Assert.True(bed.Device.IsBuffering);

                    using (var handed = new HandedToTheLibrary())
                    {
                        Assert.True(bed.MicGain.RequestSetState(6f));
                        Assert.False(bed.MicGain.StateIsSynchronised);
                        Thread.Sleep(400);
                        Assert.False(handed.Any("[dscr: SetParameterStates]"));

                        Assert.True(bed.Device.StopBuffering(token));
                        Assert.False(bed.Device.StopBuffering(token));
                        DanteTestBed.WaitFor(() => handed.Any("[dst: " + bed.Device.Name + "][dscr: SetParameterStates]"), "the states sent");
                        // Sent states are followed by a request for the device's bulk status.
                        DanteTestBed.WaitFor(() => bed.Device.State.ValidationInProgress, "validation asked for");
                    }

                    // The device confirms the state, so the component is synchronised again.
                    bed.Tells(DeviceBed.Contract, false, DeviceBed.State(ParameterId.MicGain, 1, 6f));
                    DanteTestBed.WaitFor(() => bed.MicGain.StateIsSynchronised, "the state confirmed");
                    Assert.Equal(6f, bed.MicGain.Received.Last());
                }
                finally
                {
                    TxManagerController.SetAutoValidateTimeout(timeout);
                    DanteNetwork.RemoveDevice(bed.Device.Name);
                }
            }
        }

        [Fact]
        public void TheGatewayFindsTheDeviceOfABrowsedDeviceAndOwnershipResolvesItsName()
        {
            using (DanteTestBed.Browse())
            {
                DanteNetwork.AddDevice("Wzd-Owner");
                try
                {
                    DanteTestBed.WaitFor(() => BrowsingDevice.GetAllValidDevices().Any(d => d.Name == "Wzd-Owner" && d.DanteInstanceId != null), "the device browsed");
                    var browsed = BrowsingDevice.GetAllValidDevices().First(d => d.Name == "Wzd-Owner");
                    using (var bed = new DeviceBed(compose: false, deviceId: browsed.DanteInstanceId.DanteDeviceId))
                    {
                        Assert.Same(bed.Device, DeviceBed.Gateway.GetDevice(browsed));
                        Assert.Same(browsed, OwnershipResolver.Instance.ResolveNameToDevice("Wzd-Owner"));
                        Assert.Equal(browsed.GetOwnerId(), OwnershipResolver.Instance.Resolve(new OwnerName("Wzd-Owner")));
                        Assert.Equal(browsed.DanteInstanceId.ToOwnerId(), browsed.GetOwnerId());
                    }
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Wzd-Owner");
                }
            }
        }

        [Fact]
        public void OwnershipResolvesNoOwnerToNoneAndAnUnknownNameToNothing()
        {
            Assert.Equal(OwnerId.None, OwnershipResolver.Instance.Resolve(OwnerName.None));
            Assert.Null(OwnershipResolver.Instance.Resolve(new OwnerName("Wzd-Nobody")));
        }
    }

    /// <summary>
    /// The program's requester of global buffering, as MEF finds it beside the bootstrap.
    /// </summary>
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    public sealed class TestBufferingRequester : IRequestsGlobalRenraTroTxBuffering
    {
        private bool requestedState;

        public bool RequestedState
        {
            get { return requestedState; }
            set
            {
                requestedState = value;
                RequestedStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler RequestedStateChanged;
    }

    [Collection("Console")]
    public class GlobalTxBufferingTests
    {
        [Fact]
        public void ARequestForGlobalBufferingBuffersEveryDeviceUntilTheLastRequestIsWithdrawn()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(RenraTroDevice).Assembly), new TypeCatalog(typeof(TestBufferingRequester)));
            using (var container = new CompositionContainer(catalog))
            using (var bed = new DeviceBed(compose: false))
            {
                Assert.Single(container.GetExportedValues<IServerBootstrapComponent>());
                var requester = container.GetExportedValue<IRequestsGlobalRenraTroTxBuffering>() as TestBufferingRequester;
                Assert.False(bed.Device.IsBuffering);

                requester.RequestedState = true;
                Assert.True(bed.Device.IsBuffering);
                requester.RequestedState = true;
                Assert.True(bed.Device.IsBuffering);

                requester.RequestedState = false;
                Assert.False(bed.Device.IsBuffering);
            }
        }
    }

    /// <summary>
    /// The rules and error paths that the device's jobs rest on.
    /// </summary>
    [Collection("Console")]
    public class RenraTroDeviceRuleTests
    {
        [Fact]
        public void AContractOfAnUnsupportedDeviceVersionFailsTheAgreementAndTheDeviceStaysInvalid()
        {
            using (var bed = new DeviceBed())
            {
                bed.Device.IsOnline = true;
                bed.Tells(new CommsContract(ProtocolVersions.VersionOneDotFour, ProtocolVersions.VersionOneDotTwo), true, DeviceBed.State(ParameterId.MicGain, 1, 3f));

                Assert.Equal(AgreementStatus.Failed, bed.Device.CommsContractNegotiator.AgreementStatus);
                Assert.Null(bed.Device.CommsContractNegotiator.Contract);
                Assert.Empty(bed.MicGain.Received);
                Assert.False(bed.Device.State.IsValid);
                Assert.False(bed.Device.State.Validate());
            }
        }

        [Fact]
        public void ADeviceThatChangesItsContractLosesTheAgreement()
        {
            using (var bed = new DeviceBed())
            {
                bed.Validate();
                bed.Tells(new CommsContract(ProtocolVersions.VersionOneDotThree, ProtocolVersions.VersionOne), false, DeviceBed.State(ParameterId.MicGain, 1, 1f));

                Assert.Equal(AgreementStatus.Failed, bed.Device.CommsContractNegotiator.AgreementStatus);
                Assert.Equal(new object[] { 12f }, bed.MicGain.Received);
                Assert.False(bed.Device.State.IsValid);
            }
        }

        [Fact]
        public void MonitoringErrorsAreKeptAndAnIncomprehensibleProtocolFailsTheAgreement()
        {
            using (var bed = new DeviceBed())
            {
                bed.Device.IsOnline = true;
                DeviceBed.Raise(new Instruction(bed.DeviceId, new Arguments(Result.BadChecksum)), ChannelDirection.TX);
                Assert.Equal(Result.BadChecksum, bed.Device.LastMonitoringError);
                Assert.Equal(AgreementStatus.Pending, bed.Device.CommsContractNegotiator.AgreementStatus);

                DeviceBed.Raise(new Instruction(bed.DeviceId, new Arguments(Result.UnsupportedProtocolVersion)), ChannelDirection.TX);
                Assert.Equal(AgreementStatus.Failed, bed.Device.CommsContractNegotiator.AgreementStatus);
            }
        }

        [Fact]
        public void InstructionsReceivedFromOtherControllersAndSetsAreNotTakenAsTheDevicesState()
        {
            using (var bed = new DeviceBed())
            {
                bed.Device.IsOnline = true;
                var update = new Arguments(Result.Update, new[] { new ParameterStateCollection(ParameterId.BulkStatus), MicGainOf(2f) }) { CommsContract = DeviceBed.Contract };
                DeviceBed.Raise(new Instruction(bed.DeviceId, update), ChannelDirection.RX);
                var set = new Arguments(Result.Set, new[] { MicGainOf(2f) }) { CommsContract = DeviceBed.Contract };
                DeviceBed.Raise(new Instruction(bed.DeviceId, set), ChannelDirection.TX);

                Assert.Equal(AgreementStatus.Pending, bed.Device.CommsContractNegotiator.AgreementStatus);
                Assert.Empty(bed.MicGain.Received);
            }
        }

        [Fact]
        public void AStateRequestedOfAnOfflineDeviceIsRefusedUnlessOfflineChangesAreAllowed()
        {
            using (var bed = new DeviceBed())
            {
                OfflineChanges.Allowed = false;
                Assert.False(bed.MicGain.RequestSetState(3f));
                Assert.Null(bed.MicGain.LastRequestedState);

                OfflineChanges.Allowed = true;
                try
                {
                    Assert.True(bed.MicGain.RequestSetState(3f));
                    Assert.True(bed.MicGain.HasOfflineRequestedState);
                    Assert.Equal(3f, bed.MicGain.LastRequestedState);

                    // The device comes with the state already set: nothing is left to push out.
                    bed.Device.IsOnline = true;
                    bed.Tells(DeviceBed.Contract, true, DeviceBed.State(ParameterId.MicGain, 1, 3f));
                    Assert.False(bed.MicGain.HasOfflineRequestedState);
                    Assert.True(bed.MicGain.StateIsSynchronised);
                }
                finally
                {
                    OfflineChanges.Allowed = false;
                }
            }
        }

        private static ParameterStateCollection MicGainOf(float gain)
        {
            return new ParameterStateCollection(ParameterId.MicGain, new ParameterData[] { new ParameterChannelData(1u, gain) });
        }

        [Fact]
        public void AnInstructionForAnUnknownDeviceIsDropped()
        {
            var unknown = DeviceBed.NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0x49, 0xFF, 0xFF, 0xFF, 0xFF });
            var update = new Arguments(Result.Update, new[] { new ParameterStateCollection(ParameterId.BulkStatus) }) { CommsContract = DeviceBed.Contract };
            DeviceBed.Raise(new Instruction(unknown, update), ChannelDirection.TX);
            Assert.Null(ConMonRegistry.Instance.GetDevices(unknown));
        }

        [Fact]
        public void RequestDelaysFallWithinTheirBounds()
        {
            for (int i = 0; i < 50; ++i)
            {
                double delay = DevicesController.GenerateRandomisedRequestDelayMilliseconds(1500, 1502);
                Assert.InRange(delay, 1500, 1501);
            }
        }
    }

    /// <summary>
    /// The program registers one behaviour specifier for all devices; the tests switch what it says.
    /// </summary>
    internal sealed class OfflineChanges : ISpecifiesDevicesBehaviour
    {
        private static readonly OfflineChanges instance = new OfflineChanges();

        static OfflineChanges()
        {
            DevicesBehaviourSpecifier.Instance.RegisterSpecifier(instance);
        }

        public static bool Allowed
        {
            get { return instance.allowed; }
            set { instance.allowed = value; }
        }

        private bool allowed;

        bool ISpecifiesDevicesBehaviour.AllowsOfflineChanges => allowed;
    }
}
