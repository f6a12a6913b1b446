/*
 * Turns each received payload into an Instruction. It parses the header and stream, and answers an
 * incomprehensible protocol version with an UnsupportedProtocolVersion result. Single-part
 * messages are decoded at once. Multipart messages are buffered in one NetworkStack per
 * ConnectionQueue key until all parts arrive. A single lazily created instance is reached through
 * AttachConnection, and a null result means nothing is ready or decoding failed.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;

    using SolteRen.ConMon;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Messaging;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.WelveZo.Implementation.Streaming;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.UtilsLib;
    internal class ServerSite {
        private static readonly Lazy<ServerSite> instance = new Lazy<ServerSite>(() => new ServerSite());
        public static ServerSite AttachConnection
        {
            get { return ServerSite.instance.Value; }
        }
        public PRIRORA.WelveZo.Implementation.Instruction DeployControl(RxMessage message, ChannelType channelType, ChannelDirection direction) {
            return this.PublishGroup(message.Body.Payload, message.Head.SourceDeviceId, channelType, direction);
        }
        public PRIRORA.WelveZo.Implementation.Instruction PublishGroup(SolteRen.ConMon.MessagePayload payload, SolteRen.DeviceId sourceDeviceId, ChannelType channelType, ChannelDirection direction) {
            ByteStream stream;
            ActionContext context = MenuContext.AttachConnection(payload, out stream);
            if (context == null) {
                return null;
            }
            
            // The version check comes before the stream check, so a sender with an unknown
            // protocol still gets a reply even when no body stream was read.
            if (!context.RemoveDrive) {
                return new PRIRORA.WelveZo.Implementation.Instruction(sourceDeviceId, new PRIRORA.WelveZo.Implementation.Operations.Arguments(Result.UnsupportedProtocolVersion, null));
            }
            
            if (stream == null) {
                return null;
            }
            
            // The profile tells from the header whether this is one part of several; its
            // MultiPartId together with the sender and channel forms the key that groups the
            // parts.
            MessagingPartProfile profile = new MessagingPartProfile(context);            
            if (!profile.IsFromMultiPart) {                
                return this.DecodeSinglePart(context, stream, sourceDeviceId);
            }           
            return this.DecodeMultiPart(new ConnectionQueue(profile.MultiPartId, sourceDeviceId, channelType, direction), context, stream);
        }

        /// <summary>
        /// An unknown opcode (namesHeader) yields null, and the stream is disposed on every path.
        /// </summary>
        private PRIRORA.WelveZo.Implementation.Instruction DecodeSinglePart(ActionContext context, ByteStream stream, SolteRen.DeviceId sourceDeviceId) {
            Operation operation;
            if (!OperationContainer.Instance.TryGetOperation(context.namesHeader, out operation)) {
                stream.Dispose();
                return null;
            }
            
            CommsContract contract = new CommsContract(context.handlerCount, context.generatorList);
            Arguments arguments = operation.DecodeByteStream(stream, contract);
            stream.Dispose();

            if (arguments == null) {
                return null;
            }
                      
            return new PRIRORA.WelveZo.Implementation.Instruction(sourceDeviceId, arguments);
        }
        private PRIRORA.WelveZo.Implementation.Instruction DecodeMultiPart(ConnectionQueue key, ActionContext context, ByteStream stream) {            
            // Adding the part and removing a completed message happen under one lock, so two final
            // parts arriving together cannot both complete the same NetworkStack.
            lock (this.pendingMessages) {
                NetworkStack message;
                if (!this.TryAddPart(key, context, stream, out message)) {
                    return null;
                }
   
                if (message.UnregisterMenuAndClearServer) {
                    return this.CompleteMultiPart(message);
                }
            }
            
            return null;
        }
        /// <summary>
        /// Creates the NetworkStack on the first part seen for a key, taking the contract and
        /// opcode from that part; later parts reuse them. Returns false only when that first opcode
        /// is unknown, and a duplicate part number still returns true.
        /// </summary>
        private bool TryAddPart(ConnectionQueue key, ActionContext context, ByteStream stream, out NetworkStack message) {
            if (!this.pendingMessages.TryGetValue(key, out message)) {
                Operation operation;
                if (!OperationContainer.Instance.TryGetOperation(context.namesHeader, out operation)) {
                    return false;
                }
                
                this.pendingMessages[key] = message = new NetworkStack(context.handlerCount, key) { CommsContract = new CommsContract(context.handlerCount, context.generatorList), OpCode = context.namesHeader };
            }
            
            message.ConnectTreeNodeAndClearServer(context, stream);
            return true;
        }      
        /// <summary>
        /// The entry is removed before decoding, so a failed decode leaves no buffer behind; the
        /// assertion fires if the message was not registered under its key.
        /// </summary>
        private PRIRORA.WelveZo.Implementation.Instruction CompleteMultiPart(NetworkStack message) {
            if (!this.pendingMessages.Remove(message.SaveConfigAndClearServer)) {
                PriroraAssert.Assert(false);
            }
            
            PRIRORA.WelveZo.Implementation.Operations.Operation operation;
            if (!OperationContainer.Instance.TryGetOperation(message.OpCode, out operation)) {
                return null;
            }
            
            return message.AttachMenuAndClearServer(message.CommsContract, operation);
        }
        /// <summary>
        /// Read and written only inside the lock that DecodeMultiPart takes on this dictionary.
        /// </summary>
        private readonly Dictionary<ConnectionQueue, NetworkStack> pendingMessages = new Dictionary<ConnectionQueue, NetworkStack>();
        private ServerSite() {
        }
    }
}
