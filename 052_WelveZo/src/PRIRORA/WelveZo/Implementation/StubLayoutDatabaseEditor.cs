/*
 * Turns a received message payload into an Instruction through one lazily created shared instance.
 * BatchBuildMemory parses the payload header and rejects unsupported versions. A single-part
 * message is decoded at once by the operation registered for the header's opcode. A multi-part
 * message has its parts gathered in pendingMessages until the entry reports completion, and only
 * then is it removed and decoded. Every path either disposes the byte stream or passes it to a
 * pending entry.
 */
using System;
using System.Collections.Generic;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation {

	internal class StubLayoutDatabaseEditor {
		/// <summary>
		/// Holds one entry per multi-part message still in progress. It is only touched under the
		/// lock taken in DecodeMultiPart.
		/// </summary>
		private readonly Dictionary<SelectionStreamDatabaseEditor, TextFileTreeDatabaseEditor> pendingMessages = new Dictionary<SelectionStreamDatabaseEditor, TextFileTreeDatabaseEditor>();

		/// <summary>
		/// Lazy&lt;T&gt; with its default mode runs the factory once, even when the first accesses
		/// race on several threads.
		/// </summary>
		private static readonly Lazy<StubLayoutDatabaseEditor> instance = new Lazy<StubLayoutDatabaseEditor>(() => new StubLayoutDatabaseEditor());

		public static StubLayoutDatabaseEditor EnableQueue => instance.Value;

		private StubLayoutDatabaseEditor() {
		}

		public Instruction InsertXmlFile(RxMessage message, ChannelType channelType, ChannelDirection channelDirection) {
			return BatchBuildMemory(message.Body.Payload, message.Head.SourceDeviceId, channelType, channelDirection);
		}

		/// <summary>
		/// Returns null when the header cannot be read, no stream comes back, the opcode is
		/// unknown, decoding yields nothing, or a multi-part message is still incomplete.
		/// </summary>
		public Instruction BatchBuildMemory(MessagePayload payload, DeviceId sourceDeviceId, ChannelType channelType, ChannelDirection channelDirection) {
			ByteStream byteStream;
			XmlFileTokenDatabaseEditor xmlFileTokenDatabaseEditor = ActivityEditor.EnableQueue(payload, out byteStream);
			if (xmlFileTokenDatabaseEditor == null) {
				return null;
			}
			if (!xmlFileTokenDatabaseEditor.SortStream) {
				// The stream is not needed on this path, and it may be null, hence the
				// null-conditional dispose.
				byteStream?.Dispose();
				return new Instruction(sourceDeviceId, new Arguments(Result.UnsupportedProtocolVersion, null));
			}
			if (byteStream == null) {
				return null;
			}
			MessagingPartProfile partProfile = new MessagingPartProfile(xmlFileTokenDatabaseEditor);
			if (!partProfile.IsFromMultiPart) {
				return DecodeSinglePart(xmlFileTokenDatabaseEditor, byteStream, sourceDeviceId);
			}
			// Channel type and direction are part of the key, so parts with the same multi-part id
			// from one device on different channels never merge.
			return DecodeMultiPart(new SelectionStreamDatabaseEditor(partProfile.MultiPartId, sourceDeviceId, channelType, channelDirection), xmlFileTokenDatabaseEditor, byteStream);
		}

		private Instruction DecodeSinglePart(XmlFileTokenDatabaseEditor header, ByteStream stream, DeviceId sourceDeviceId) {
			if (!OperationContainer.Instance.TryGetOperation(header.idAvailable, out Operation operation)) {
				// No operation can consume the stream, so it is released here.
				stream.Dispose();
				return null;
			}
			CommsContract commsContract = new CommsContract(header.outputID, header.firstLog);
			Arguments arguments;
			try {
				arguments = operation.DecodeByteStream(stream, commsContract);
			} finally {
				stream.Dispose();
			}
			if (arguments == null) {
				return null;
			}
			return new Instruction(sourceDeviceId, arguments);
		}

		private Instruction DecodeMultiPart(SelectionStreamDatabaseEditor key, XmlFileTokenDatabaseEditor header, ByteStream stream) {
			// Adding a part, testing completion and removing the entry happen under one lock. This
			// keeps two threads from both completing, or both creating, the same entry.
			lock (pendingMessages) {
				if (!TryAddPart(key, header, stream, out TextFileTreeDatabaseEditor entry)) {
					return null;
				}
				if (entry.DisconnectStub) {
					return CompleteMessage(entry);
				}
			}
			return null;
		}

		/// <summary>
		/// The caller must hold the pendingMessages lock. Only the first part of a key creates an
		/// entry, and that part's contract and opcode stay fixed for the whole message. Every part,
		/// the first included, is then handed to the entry through CloneQueue.
		/// </summary>
		private bool TryAddPart(SelectionStreamDatabaseEditor key, XmlFileTokenDatabaseEditor header, ByteStream stream, out TextFileTreeDatabaseEditor entry) {
			if (!pendingMessages.TryGetValue(key, out entry)) {
				if (!OperationContainer.Instance.TryGetOperation(header.idAvailable, out Operation operation)) {
					stream.Dispose();
					return false;
				}
				Dictionary<SelectionStreamDatabaseEditor, TextFileTreeDatabaseEditor> dictionary = pendingMessages;
				SelectionStreamDatabaseEditor dictionaryKey = key;
				TextFileTreeDatabaseEditor textFileTreeTokenDatabaseEditor = new TextFileTreeDatabaseEditor(header.outputID, key) {
					CommsContract = new CommsContract(header.outputID, header.firstLog),
					OpCode = header.idAvailable
				};
				TextFileTreeDatabaseEditor textFileTreeTokenDatabaseEditor2 = textFileTreeTokenDatabaseEditor;
				dictionary[dictionaryKey] = textFileTreeTokenDatabaseEditor;
				entry = textFileTreeTokenDatabaseEditor2;
			}
			entry.CloneQueue(header, stream);
			return true;
		}

		private Instruction CompleteMessage(TextFileTreeDatabaseEditor entry) {
			// The entry is removed before decoding, so a later part with the same key starts a
			// fresh entry. The assert flags an entry that is no longer in the dictionary.
			if (!pendingMessages.Remove(entry.SortStream)) {
				PriroraAssert.Assert(false);
			}
			// If the opcode no longer resolves, the parts already gathered are dropped, because
			// the entry has been removed.
			if (!OperationContainer.Instance.TryGetOperation(entry.OpCode, out Operation operation)) {
				return null;
			}
			return entry.DisconnectToolbox(entry.CommsContract, operation);
		}
	}
}
