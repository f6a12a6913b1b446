/*
 * Gathers the parts of one multi-part message, keyed by each part's condition set, and decides
 * when all of them are in. TryAddMessage stores a part unless one with the same OpCode is already
 * held. IsComplete compares the expected total carried on the first stored key with the part
 * count. Once complete, AttemptToGetArguments joins the parts in OpCode order and decodes them
 * with the given operation; all access to the stored parts happens under a lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal class ActionInfoConditionSet : IDisposable
    {
        public ActionInfoConditionSet(Version protocol, OutlineServiceConditionSet outlineService)
        {
            _protocol = protocol;
            OutlineService = outlineService;
        }

        public OutlineServiceConditionSet OutlineService
        {
            get;
        }

        public CommsContract CommsContract
        {
            get { return _commsContract; }
            set { _commsContract = value; }
        }

        public uint OpCode
        {
            get { return _opCode; }
            set { _opCode = value; }
        }

        public bool IsComplete
        {
            get
            {
                lock (_messageStreams)
                {
                    // The Count test runs first, so MessageCount, which throws on an empty
                    // dictionary, is reached only when at least one part is held; the expected
                    // total is read from the first key the dictionary yields.
                    return _messageStreams.Count > 0 && _messageStreams.Keys.First().TotalDataBytes == MessageCount;
                }
            }
        }

        /// <summary>
        /// Takes no lock itself; it is only read inside the lock taken by IsComplete.
        /// </summary>
        private int MessageCount
        {
            get
            {
                int c = _messageStreams.Count;
                if (c == 0)
                {
                    throw new InvalidOperationException("Unable to determine multipart messaging total");
                }
                // Under the initial protocol version one stored part is not counted: with four
                // parts held the count is 3 and matches a total of 3, while under any other
                // version three parts give 3.
                return _protocol.Equals(ProtocolVersions.InitialVersion) ? c - 1 : c;
            }
        }

        private ByteStream Stream
        {
            get
            {
                lock (_messageStreams)
                {
                    // Parts are joined in ascending OpCode order whatever order they arrived in,
                    // and the result is null until every part is present; IsComplete takes the
                    // same lock again, which Monitor allows on the same thread.
                    return IsComplete ? new ByteStream(_messageStreams.OrderBy(ms => ms.Key.OpCode).Select(ms => ms.Value)) : null;
                }
            }
        }

        public bool TryAddMessage(ActivatorSettingsConditionSet conditions, ByteStream messageStream)
        {
            lock (_messageStreams)
            {
                // if a message with this op code has already been added, ignore
                if (_messageStreams.Keys.Any(conds => conds.OpCode == conditions.OpCode))
                {
                    return false;
                }
                // The check above compares OpCode rather than key identity, so a second condition
                // set object for an already stored part is turned away even though it would be a
                // distinct dictionary key.
                _messageStreams[conditions] = messageStream;
                return true;
            }
        }

        public Instruction AttemptToGetArguments(CommsContract commsContract, Operation operation)
        {
            // Null comes back both while parts are still missing and when the operation decodes
            // nothing.
            ByteStream bs = Stream;
            if (bs == null)
            {
                return null;
            }
            Arguments arguments = operation.DecodeByteStream(bs, commsContract);
            return arguments != null ? new Instruction(OutlineService.GenerateToolbar, arguments) : null;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_messageStreams)
                {
                    // Clearing happens under the same lock the readers use, after which IsComplete
                    // reports false and Stream yields null.
                    CommsContract = null;
                    _messageStreams.Clear();
                }
            }
        }

        private readonly Version _protocol;
        private CommsContract _commsContract;

        private uint _opCode;
        private readonly Dictionary<ActivatorSettingsConditionSet, ByteStream> _messageStreams = new Dictionary<ActivatorSettingsConditionSet, ByteStream>();
    }
}
