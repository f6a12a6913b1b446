/*
 * Turns received message payloads into Instructions through one shared instance. A payload is
 * split into its condition set and byte stream; an unsupported protocol yields an
 * UnsupportedProtocolVersion instruction, and single-part messages are decoded at once with the
 * operation found by ContainerOpCode. Multi-part ones are gathered in ActionInfoConditionSet
 * entries keyed by an OutlineServiceConditionSet, and when a group reports complete it is removed
 * and its joined stream decoded. The group dictionary is only touched while its lock is held.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal class PathSettingsConditionSet
    {
        /// <summary>
        /// Created on first access through Lazy, whose default mode builds the instance once even
        /// when the first calls arrive together.
        /// </summary>
        public static PathSettingsConditionSet Instance
        {
            get { return LazyInstance.Value; }
        }

        public Instruction AttemptShowMessage(SolteRen.ConMon.RxMessage message, SolteRen.ConMon.ChannelType channelType, SolteRen.ConMon.ChannelDirection channelDirection)
        {
            // The source device id from the message head becomes the device of a single-part
            // Instruction and part of the group key for multi-part ones.
            return AttemptShowMessage(message.Body.Payload, message.Head.SourceDeviceId, channelType, channelDirection);
        }

        public Instruction AttemptShowMessage(SolteRen.ConMon.MessagePayload payload, SolteRen.DeviceId deviceId, SolteRen.ConMon.ChannelType channelType, SolteRen.ConMon.ChannelDirection channelDirection)
        {
            ByteStream bs;
            // A null condition set means the payload yielded nothing usable, and the message is
            // dropped.
            ActivatorSettingsConditionSet acs = ConditionStack.DeleteStore(payload, out bs);
            if (acs == null)
            {
                return null;
            }
            // Checked before the null-stream test so an unsupported version is reported even when
            // no stream came back; any stream is released because nothing will decode it.
            if (!acs.IsProtocolComprehensible)
            {
                bs?.Dispose();
                return new Instruction(deviceId, new Arguments(Result.UnsupportedProtocolVersion, null));
            }
            if (bs == null)
            {
                return null;
            }

            // MessagingPartProfile decides from the condition set whether this part belongs to a
            // multi-part message and supplies its id.
            MessagingPartProfile mpp = new MessagingPartProfile(acs);
            if (!mpp.IsFromMultiPart)
            {
                return AttemptOperationExecution(acs, bs, deviceId);
            }
            // The group key is built from the multi-part id, the source device and the channel
            // type and direction.
            return AttemptOperationExecution(new OutlineServiceConditionSet(mpp.MultiPartId, deviceId, channelType, channelDirection), acs, bs);
        }

        private Instruction AttemptOperationExecution(ActivatorSettingsConditionSet acs, ByteStream bs, SolteRen.DeviceId deviceId)
        {
            Operation operation;
            try
            {
                // An unknown ContainerOpCode drops the message; the finally block still releases
                // the stream.
                if (!OperationContainer.Instance.TryGetOperation(acs.ContainerOpCode, out operation))
                {
                    return null;
                }
                // The contract is built fresh from this part's protocol and peer versions for this
                // one decode.
                CommsContract cc = new CommsContract(acs.VesrionProtocol, acs.PeerVersion);
                Arguments args = operation.DecodeByteStream(bs, cc);
                return args != null ? new Instruction(deviceId, args) : null;
            }
            finally
            {
                // A single-part stream is always disposed here; multi-part streams stay held by
                // the collector.
                bs.Dispose();
            }
        }

        private Instruction AttemptOperationExecution(OutlineServiceConditionSet outlineService, ActivatorSettingsConditionSet acs, ByteStream bs)
        {
            // The lock covers lookup, adding the part, the completeness check and the final
            // decode, so two parts of one group on different threads cannot both complete it.
            lock (_actionInfoDictionary)
            {
                ActionInfoConditionSet aic;
                if (!TryGetActionInfo(outlineService, acs, bs, out aic))
                {
                    return null;
                }
                return aic.IsComplete ? CompleteActionInfo(aic) : null;
            }
        }

        private bool TryGetActionInfo(OutlineServiceConditionSet outlineService, ActivatorSettingsConditionSet acs, ByteStream bs, out ActionInfoConditionSet aic)
        {
            // The first part of a group creates its entry and fixes the protocol, contract and
            // OpCode used for the whole message; later parts only add their stream.
            if (!_actionInfoDictionary.TryGetValue(outlineService, out aic))
            {
                Operation operation;
                if (!OperationContainer.Instance.TryGetOperation(acs.ContainerOpCode, out operation))
                {
                    // With no operation for the ContainerOpCode no group is created, so the stream
                    // is released here because nothing else holds it.
                    bs.Dispose();
                    return false;
                }
                _actionInfoDictionary[outlineService] = aic = new ActionInfoConditionSet(acs.VesrionProtocol, outlineService)
                {
                    CommsContract = new CommsContract(acs.VesrionProtocol, acs.PeerVersion),
                    OpCode = acs.ContainerOpCode
                };
            }
            aic.TryAddMessage(acs, bs);
            return true;
        }

        private Instruction CompleteActionInfo(ActionInfoConditionSet aic)
        {
            // The group is removed before decoding, so whether decoding succeeds or yields null,
            // its parts are not kept for a later message with the same key.
            if (!_actionInfoDictionary.Remove(aic.OutlineService))
            {
                PriroraAssert.Assert(false);
            }
            Operation o;
            // The operation is looked up again by the stored OpCode; if none is found the
            // completed group is dropped with a null result.
            return OperationContainer.Instance.TryGetOperation(aic.OpCode, out o) ? aic.AttemptToGetArguments(aic.CommsContract, o) : null;
        }

        /// <summary>
        /// Private so that Instance is the only way to reach the object.
        /// </summary>
        private PathSettingsConditionSet()
        {}

        private static readonly Lazy<PathSettingsConditionSet> LazyInstance = new Lazy<PathSettingsConditionSet>(() => new PathSettingsConditionSet());

        private readonly Dictionary<OutlineServiceConditionSet, ActionInfoConditionSet> _actionInfoDictionary = new Dictionary<OutlineServiceConditionSet, ActionInfoConditionSet>();
    }
}
