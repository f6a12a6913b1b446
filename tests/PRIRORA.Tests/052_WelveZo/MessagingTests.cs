using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Ownership;
using SolteRen;
using SolteRen.ConMon;
using Xunit;
using Result = PRIRORA.WelveZo.Implementation.Operations.Result;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.Tests.WelveZoImplementation
{
    public class MessagingTests
    {
        private static readonly CommsContract Contract = new CommsContract(ProtocolVersions.VersionOneDotFour, ProtocolVersions.VersionOne);

        private static Arguments Args(Result result, ParameterId parameterId, params ParameterData[] states)
        {
            return new Arguments(result, new[] { new ParameterStateCollection(parameterId, states) }) { CommsContract = Contract };
        }

        private static uint[] Words(MessagePayload payload)
        {
            return Enumerable.Range(0, payload.Length / 4)
                .Select(i => (uint)(payload.Data[i * 4] << 24 | payload.Data[i * 4 + 1] << 16 | payload.Data[i * 4 + 2] << 8 | payload.Data[i * 4 + 3]))
                .ToArray();
        }

        private static MessagePayload Payload(params uint[] words)
        {
            return new MessagePayload(words.SelectMany(w => Enumerable.Reverse(BitConverter.GetBytes(w))).ToArray());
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

        private static uint FloatWord(float value)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
        }

        // A device id as SolteRen builds one from a received message head (its native id).
        private static unsafe DeviceId NewDeviceId(byte[] nativeId)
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

        // The received-message path: MessageHandler hands each ConMon message to the decoder.
        private static Instruction Decode(MessagePayload payload)
        {
            var deviceId = NewDeviceId(new byte[] { 0, 0x1D, 0xC1, 0xFF, 0xFE, 1, 2, 3 });
            var decoderType = typeof(MessageComposer).Assembly.GetType("PRIRORA.WelveZo.Implementation.MessageDecoder");
            var decoder = decoderType.GetProperty("Instance").GetValue(null);
            var decode = decoderType.GetMethod("Decode", new[] { typeof(MessagePayload), typeof(DeviceId), typeof(ChannelType), typeof(ChannelDirection) });
            return (Instruction)decode.Invoke(decoder, new object[] { payload, deviceId, ChannelType.Monitoring, ChannelDirection.RX });
        }

        [Fact]
        public void ASetIsComposedAsHeaderParameterHeaderAndChannelData()
        {
            Operation set;
            OperationContainer.Instance.TryGetOperation(typeof(SetParameterOperation), out set);

            var payloads = MessageComposer.Instance.ComposeMessagePayloads(set,
                Args(Result.Set, ParameterId.MicGain, new ParameterChannelData(2u, 6f)), true);

            var data = new[] { 2u, FloatWord(6f) };
            Assert.Equal(new[]
            {
                0x00010004u, 0x00010000u, 0u, 0u, 0u, 1u,
                (uint)ParameterId.MicGain, 2u, Checksum(data), data[0], data[1]
            }, Words(payloads.Single()));
        }

        [Fact]
        public void ASetTooLargeForOneMessageIsSplitIntoMessagesThatFit()
        {
            Operation set;
            OperationContainer.Instance.TryGetOperation(typeof(SetParameterOperation), out set);
            var states = Enumerable.Range(1, 400).Select(i => (ParameterData)new ParameterChannelData((uint)i, 6f)).ToArray();

            var payloads = MessageComposer.Instance.ComposeMessagePayloads(set, Args(Result.Set, ParameterId.MicGain, states), true).ToList();

            Assert.True(payloads.Count > 1);
            Assert.All(payloads, payload => Assert.True(payload.Length <= MessagePayload.MaxControlSizeBytes));
        }

        [Fact]
        public void AComposedSetDecodesToTheSameStates()
        {
            Operation set;
            OperationContainer.Instance.TryGetOperation(1u, out set);
            var payload = MessageComposer.Instance.ComposeMessagePayloads(set, Args(Result.Set, ParameterId.PhantomPowerState,
                new ParameterChannelData(1u, true), new ParameterChannelData(7u, false)), true).Single();

            var instruction = Decode(payload);

            var states = instruction.OperationArguments.ParameterStates.Single();
            Assert.Equal(Result.Set, instruction.OperationArguments.Result);
            Assert.Equal(ParameterId.PhantomPowerState, states.ParameterId);
            Assert.Equal(new uint?[] { 1u, 7u }, states.States.Cast<ParameterChannelData>().Select(s => s.Channel));
            Assert.Equal(new object[] { true, false }, states.States.Select(s => s.State));
            Assert.Equal(Contract, instruction.OperationArguments.CommsContract);
        }

        [Fact]
        public void AnUnsignedParameterIsComposedAndDecodedBack()
        {
            Operation set;
            OperationContainer.Instance.TryGetOperation(typeof(SetParameterOperation), out set);

            var payload = MessageComposer.Instance.ComposeMessagePayloads(set,
                Args(Result.Set, ParameterId.FanSpeed, new ParameterChannelData(2u, 1500u)), true).Single();

            var data = new[] { 2u, 1500u };
            Assert.Equal(new[]
            {
                0x00010004u, 0x00010000u, 0u, 0u, 0u, 1u,
                (uint)ParameterId.FanSpeed, 2u, Checksum(data), data[0], data[1]
            }, Words(payload));
            Assert.Equal(new object[] { 1500u }, Decode(payload).OperationArguments.ParameterStates.Single().States.Select(s => s.State));
        }

        [Fact]
        public void ARequestCarriesTheChannelsAskedButNoData()
        {
            Operation request;
            OperationContainer.Instance.TryGetOperation(typeof(RequestParameterOperation), out request);

            var payload = MessageComposer.Instance.ComposeMessagePayloads(request,
                Args(Result.Get, ParameterId.MicGain, new ParameterChannelData(3u)), false).Single();

            Assert.Equal(new[] { 0x00010004u, 0x00010000u, 0u, 0u, 0u, 2u, (uint)ParameterId.MicGain, 1u, Checksum(3u), 3u }, Words(payload));
        }

        [Fact]
        public void ADecodedRequestGivesTheParameterAsked()
        {
            Operation request;
            OperationContainer.Instance.TryGetOperation(typeof(RequestParameterOperation), out request);
            var payload = MessageComposer.Instance.ComposeMessagePayloads(request,
                Args(Result.Get, ParameterId.MicGain, new ParameterChannelData(3u)), false).Single();

            Assert.Equal(ParameterId.MicGain, Decode(payload).OperationArguments.ParameterStates.Single().ParameterId);
        }

        [Fact]
        public void AnUpdateReadsItsResultCodeAndAnOwnershipDomain()
        {
            var domain = new[] { (uint)DomainId.AnalogueInputChannel, 3u, 1u };
            var owner = new[] { 5u, 7u, 0x4465736Bu, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 2u };
            var data = domain.Concat(owner).Concat(new[] { (uint)ResultCode.Disabled }).ToArray();
            var payload = Payload(new[] { 0x00010004u, 0x00010000u, 0u, 0u, 0u, 3u,
                (uint)ParameterId.Owner, 0u, (uint)data.Length, Checksum(data) }.Concat(data).ToArray());

            var state = (OwnershipDomainData)Decode(payload).OperationArguments.ParameterStates.Single().States.Single();

            Assert.Equal(new Domain(DomainId.AnalogueInputChannel, 3u, 1u), state.Domain);
            Assert.Equal(ResultCode.Disabled, state.ResultCode);
            Assert.Equal(new Owner(new OwnerId(0x500000007UL), new OwnerName("Desk"), 2u), state.State);
        }

        [Fact]
        public void DamagedOrForeignPayloadsAreReportedAsSuch()
        {
            var data = new[] { 2u, FloatWord(1f) };
            var badChecksum = Payload(0x00010004u, 0x00010000u, 0u, 0u, 0u, 1u, (uint)ParameterId.MicGain, 2u, Checksum(data) + 1, data[0], data[1]);
            var tooBig = Payload(0x00010004u, 0x00010000u, 0u, 0u, 0u, 1u, (uint)ParameterId.MicGain, 1448u * 4 * 100 + 1, 0u);
            var newerProtocol = Payload(0x00020000u, 0u, 0u, 0u, 0u, 1u);

            Assert.Equal(Result.BadChecksum, Decode(badChecksum).OperationArguments.Result);
            Assert.Equal(Result.DataAssumedCorrupt, Decode(tooBig).OperationArguments.Result);
            Assert.Equal(Result.UnsupportedProtocolVersion, Decode(newerProtocol).OperationArguments.Result);
        }

        [Fact]
        public void APayloadWithAnUnregisteredOpCodeIsReportedAsCorrupt()
        {
            var data = new[] { 2u, FloatWord(1f) };
            var unknownOpCode = Payload(0x00010004u, 0x00010000u, 0u, 0u, 0u, 99u, (uint)ParameterId.MicGain, 2u, Checksum(data), data[0], data[1]);

            Assert.Equal(Result.DataAssumedCorrupt, Decode(unknownOpCode).OperationArguments.Result);
        }

        [Fact]
        public void MultiPartUpdatesAreDecodedWhenTheirLastPartArrives()
        {
            var first = new[] { 4u, FloatWord(1f), 0u };
            var second = new[] { 5u, FloatWord(2f), 0u };
            Func<uint, uint[], MessagePayload> part = (index, data) => Payload(new[] { 0x00010004u, 0x00010000u, 77u, 2u, index, 3u,
                (uint)ParameterId.LineGain, 0u, 3u, Checksum(data) }.Concat(data).ToArray());

            Assert.Null(Decode(part(1u, second)));
            var instruction = Decode(part(0u, first));

            Assert.Equal(new uint?[] { 4u, 5u },
                instruction.OperationArguments.ParameterStates.Single().States.Cast<ParameterChannelData>().Select(s => s.Channel));
        }

        [Fact]
        public void ALegacyProtocolHeaderHasNoContractWordButAParameterVersion()
        {
            Operation set;
            OperationContainer.Instance.TryGetOperation(1u, out set);
            var legacy = new Arguments(Result.Set, ParameterId.DeviceProtect, true)
            {
                CommsContract = CommsContract.BuildWithLowestSupportedProtocolVersion(Version.None)
            };

            var words = Words(MessageComposer.Instance.ComposeMessagePayloads(set, legacy, true).Single());

            Assert.Equal(new[] { 0u, 0u, 0u, 0u, 1u, (uint)ParameterId.DeviceProtect, 1u, 1u, Checksum(1u), 1u }, words);
        }
    }
}
