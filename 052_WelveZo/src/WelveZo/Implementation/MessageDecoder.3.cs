/*
 * Turns received message payloads into Instructions. Each payload is first split into a header and
 * a body stream. An unreadable header yields null, and an incomprehensible protocol version yields
 * an UnsupportedProtocolVersion result. Single-part messages are decoded at once by the operation
 * registered for the header's opcode. Parts of multipart messages are buffered in one shared,
 * lock-guarded dictionary of assemblers keyed by multipart id, device, channel type and direction.
 * An instruction comes back only when the part that completes the set arrives, and that entry is
 * then removed.
 */
using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using DeviceId = SolteRen.DeviceId;

namespace PRIRORA.WelveZo.Implementation
{
    internal class MessageDecoder
    {
        private MessageDecoder()
        {
        }

        /// <summary>
        /// The single instance is created lazily on first access, so every caller shares the same
        /// pending multipart assemblers.
        /// </summary>
        public static MessageDecoder Instance => instance.Value;

        public Instruction Decode(RxMessage message , ChannelType channelType , ChannelDirection channelDirection)
        {
            return this.Decode( message.Body.Payload , message.Head.SourceDeviceId , channelType , channelDirection );
        }

        public Instruction Decode(MessagePayload payload , DeviceId deviceId , ChannelType channelType , ChannelDirection channelDirection)
        {
            ByteStream stream;
            // Splits the payload into a header and a body stream; a null header means the payload
            // could not be read, and nothing else is attempted.
            MessageHeader header = DeviceInvokerMethodTree.CheckDatabase( payload , out stream );
            if (header == null)
                return null;

            if (!header.IsVersionComprehensible)
            {
                // The stream is disposed here because no operation will take it over on this path.
                if (stream != null)
                    stream.Dispose();
                return new Instruction( deviceId , new Arguments( Result.UnsupportedProtocolVersion , null ) );
            }

            if (stream == null)
                return null;

            // A header whose multipart total is zero takes the single-part path.
            var profile = new MessagingPartProfile( header );
            if (!profile.IsFromMultiPart)
                return this.DecodeSinglePart( header , stream , deviceId );

            return this.DecodeMultiPart( new ActivityListMethodTree( profile.MultiPartId , deviceId , channelType , channelDirection ) , header , stream );
        }

        private Instruction DecodeSinglePart(MessageHeader header , ByteStream stream , DeviceId deviceId)
        {
            Operation operation;
            // An unknown opcode drops the message: the stream is released and null is returned.
            if (!OperationContainer.Instance.TryGetOperation( header.OpCode , out operation ))
            {
                stream.Dispose();
                return null;
            }

            CommsContract contract = new CommsContract( header.ProtocolVersion , header.AlternateVersion );
            Arguments arguments = operation.DecodeByteStream( stream , contract );
            stream.Dispose();
            if (arguments == null)
                return null;

            return new Instruction( deviceId , arguments );
        }

        private Instruction DecodeMultiPart(ActivityListMethodTree key , MessageHeader header , ByteStream stream)
        {
            // The add and the completeness check run under one lock, so two parts arriving
            // together cannot both create an assembler for the same key or both complete it.
            lock (this.assemblers)
            {
                MultiPartMessageAssembler assembler;
                if (!this.TryAddPart( key , header , stream , out assembler ))
                    return null;
                if (assembler.IsComplete)
                    return this.CompleteMultiPart( assembler );
            }
            // Null is returned for every part that does not finish its message.
            return null;
        }

        private Boolean TryAddPart(ActivityListMethodTree key , MessageHeader header , ByteStream stream , out MultiPartMessageAssembler assembler)
        {
            // The first part seen for a key creates the assembler and fixes its opcode and
            // contract from that part's header; later parts with the same key reuse them.
            if (!this.assemblers.TryGetValue( key , out assembler ))
            {
                Operation operation;
                if (!OperationContainer.Instance.TryGetOperation( header.OpCode , out operation ))
                {
                    stream.Dispose();
                    return false;
                }
                assembler = new MultiPartMessageAssembler( header.ProtocolVersion , key )
                {
                    CommsContract = new CommsContract( header.ProtocolVersion , header.AlternateVersion) , OpCode = header.OpCode
                };
                this.assemblers[key] = assembler;
            }
            assembler.AddPart( header , stream );
            return true;
        }

        private Instruction CompleteMultiPart(MultiPartMessageAssembler assembler)
        {
            // Removing the entry before decoding means a later part with the same key starts a
            // fresh assembler; a missing entry is treated as an assertion failure.
            if (!this.assemblers.Remove( assembler.Key ))
                PriroraAssert.Assert( false );
            Operation operation;
            // The opcode is looked up again, and an unregistered one yields null.
            if (!OperationContainer.Instance.TryGetOperation( assembler.OpCode , out operation ))
                return null;
            return assembler.BuildInstruction( assembler.CommsContract , operation );
        }

        private static readonly Lazy<MessageDecoder> instance = new Lazy<MessageDecoder>( () => new MessageDecoder() );

        private readonly Dictionary<ActivityListMethodTree , MultiPartMessageAssembler> assemblers = new Dictionary<ActivityListMethodTree , MultiPartMessageAssembler>();
    }
}
