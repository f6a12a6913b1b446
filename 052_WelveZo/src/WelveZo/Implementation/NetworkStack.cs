/*
 * Buffers the parts of one multipart message until the number of stored parts matches the total
 * declared in a stored header. It then joins the part streams in part-number order and has the
 * operation decode them into an Instruction. ServerSite creates one instance per ConnectionQueue
 * key, sets CommsContract and OpCode, and adds parts through ConnectTreeNodeAndClearServer. It
 * then checks UnregisterMenuAndClearServer before calling AttachMenuAndClearServer. Every access
 * to the parts dictionary locks on it.
 */
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Streaming;

    internal class NetworkStack : DisposableObject
    {
        /// <summary>
        /// Maps each part's header to its payload stream; duplicate parts are rejected by part
        /// number (lockList), not by this key.
        /// </summary>
        private readonly Dictionary<ActionContext, ByteStream> parts = new Dictionary<ActionContext, ByteStream>();

        private readonly ConnectionQueue key;

        private readonly PRIRORA.WelveZo.Version protocolVersion;

        private PRIRORA.WelveZo.Implementation.CommsContract commsContract;
        private uint opCode;

        public NetworkStack(PRIRORA.WelveZo.Version protocolVersion, ConnectionQueue key)
        {
            this.protocolVersion = protocolVersion;
            this.key = key;
        }

        public ConnectionQueue SaveConfigAndClearServer { get { return this.key; } }

        public PRIRORA.WelveZo.Implementation.CommsContract CommsContract
        {
            get
            {
                return this.commsContract;
            }

            set
            {
                this.commsContract = value;
            }
        }       

        public uint OpCode
        {
            get
            {
                return this.opCode;
            }

            set
            {
                this.opCode = value;
            }
        }

        /// <summary>
        /// True once the declared total (rootUri) of the first enumerated header equals
        /// ExpectedPartCount. Under the initial protocol version this needs one more part than the
        /// total, so a total of 3 completes at 4 stored parts.
        /// </summary>
        public bool UnregisterMenuAndClearServer
        {
            get
            {
                lock (this.parts)
                {
                    return this.parts.Count > 0 && this.parts.Keys.First().rootUri == this.ExpectedPartCount;
                }
            }
        }

        /// <summary>
        /// Throws when nothing is stored; its only caller checks Count &gt; 0 first, and the
        /// &amp;&amp; short-circuits.
        /// </summary>
        private int ExpectedPartCount
        {
            get
            {
                var count = this.parts.Count;

                if (count == 0)
                {
                    throw new InvalidOperationException("Unable to determine multipart messaging total");
                }

                return this.protocolVersion.Equals(ProtocolVersions.InitialVersion) ? count - 1 : count;
            }
        }

        /// <summary>
        /// Returns null until every part is present; otherwise it orders the streams by part
        /// number, so arrival order does not matter. The lock taken again inside
        /// UnregisterMenuAndClearServer is reentrant on the same thread.
        /// </summary>
        private ByteStream CombinedStream
        {
            get
            {
                lock (parts)
                    if (!this.UnregisterMenuAndClearServer)
                        return null;
                    else
                        return
                          new ByteStream(
                            parts.OrderBy(r => r.Key.lockList).Select(p => p.Value));
            }
        }  

        /// <summary>
        /// Returns false and keeps the earlier stream when a part with the same number is already
        /// stored.
        /// </summary>
        public bool ConnectTreeNodeAndClearServer(ActionContext context, ByteStream stream) {
            lock (parts) {
                if (this.parts.Keys.Any(p => p.lockList == context.lockList)) {
                    return false;
                }
            
                this.parts[context] = stream;
                return true;
            }
        }

        /// <summary>
        /// Returns null when parts are missing or decoding fails; decoding uses the contract passed
        /// in, not the stored CommsContract.
        /// </summary>
        public PRIRORA.WelveZo.Implementation.Instruction AttachMenuAndClearServer(PRIRORA.WelveZo.Implementation.CommsContract contract, Operation operation) {
            ByteStream stream = this.CombinedStream;
            if (stream == null) {
                return null;
            }

            var arguments = operation.DecodeByteStream(stream, contract);

            if (arguments == null) {
                return null;
            }

            return new PRIRORA.WelveZo.Implementation.Instruction(this.key.ShowTreeNode, arguments);
        }

        /// <summary>
        /// Clears the contract and parts under the lock, and base Dispose runs even if clearing
        /// throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources) {
            try {
                if (canDisposeManagedResources) {
                    lock (this.parts) {
                        CommsContract = null;
                        this.parts.Clear();
                    }
                }
            }
            finally {
                base.Dispose(canDisposeManagedResources);
            }
        }       
    }
}
