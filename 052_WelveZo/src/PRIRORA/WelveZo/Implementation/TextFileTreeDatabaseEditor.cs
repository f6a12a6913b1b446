using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;


namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Manages the aggregation of multipart operation messages. Messages containing multiple parts
    /// must be queued and ordered for subsequent delivery, allowing the service type to be
    /// dispatched with any multipart message as a single operation context..
    /// </summary>
    class TextFileTreeDatabaseEditor : IDisposable
    {
        readonly Version version;
        readonly SelectionStreamDatabaseEditor streams;
        /// <summary>
        /// Parts keyed by their token; access is guarded by locking this dictionary.
        /// </summary>
        readonly Dictionary<XmlFileTokenDatabaseEditor, ByteStream> token = new Dictionary<XmlFileTokenDatabaseEditor, ByteStream>();

        CommsContract commsContract;
        uint opCode;

        public TextFileTreeDatabaseEditor(Version version, SelectionStreamDatabaseEditor streams)
        {
            this.version = version;
            this.streams = streams;
        }

        public SelectionStreamDatabaseEditor Streams {
            get { return streams; }
        }

        /// <summary>
        /// Gets or sets the comms contract.
        /// </summary>
        public CommsContract CommsContract {
            get {
                return commsContract;
            }
            set {
                commsContract = value;
            }
        }

        /// <summary>
        /// Gets or sets the operation code.
        /// </summary>
        public uint OpCode {
            get {
                return opCode;
            }
            set {
                opCode = value;
            }
        }


        /// <summary>
        /// Gets a value indicating whether all parts of the message have been received.
        /// </summary>
        public bool IsReady {
            get {
                lock (token) {
                    // Ready once the total carried by any stored part equals the number of parts
                    // received, as adjusted by ExpectedTotal.
                    return (token.Count > 0) && (token.Keys.First().Total == ExpectedTotal);
                }
            }
        }

        int ExpectedTotal {
            get {
                var count = token.Count;
                // With no parts stored there is no total to compare against, so this throws;
                // IsReady checks Count first to avoid it.
                if (0 == count) {
                    throw new InvalidOperationException("Unable to determine multipart messaging total");
                }

				// hack for initial version to avoid looking at *maybe invalid* total
				if (version.Equals(ProtocolVersions.InitialVersion)) {
					// For the initial protocol version the received count is reduced by one, so
					// e.g. three parts match a total of two.
					return (count - 1);
				}

                return count;
            }
        }

        ByteStream AggregatedStream {
            get {
                lock (token) {
                    // Returns null until every part has arrived, so callers can poll.
                    if (!IsReady) {
                        return null;
                    }

                    // Parts are joined in ascending OpCode order, whatever order they arrived in.
                    return new ByteStream(
                        token.OrderBy(it => it.Key.OpCode).Select(it => it.Value)
                    );
                }
            }
        }

        public bool TryAddPart(XmlFileTokenDatabaseEditor id, ByteStream stream)
        {
            lock (token) {
                // OpCode identifies a part's position; a second part with the same OpCode is
                // rejected and the stored one kept.
                if (token.Keys.Any(it => it.OpCode == id.OpCode)) {
                    return false;
                }

                token[id] = stream;
                return true;
            }
        }
        public Instruction CreateInstruction(CommsContract commsContract, Operation operation)
        {
            var stream = AggregatedStream;
            // Null means not all parts have arrived; the caller may retry after adding more.
            if (null == stream) {
                return null;
            }

            var args = operation.DecodeByteStream(stream, commsContract);
            // A failed decode also yields null instead of throwing.
            if (null == args) {
                return null;
            }

            return new Instruction(streams.JoinCondition, args);
        }

        #region IDisposable implementation
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                // Clearing under the lock keeps it from racing with TryAddPart or IsReady on other
                // threads.
                lock (token) {
                    CommsContract = null;
                    token.Clear();
                }
            }
        }
        #endregion
    }
}
