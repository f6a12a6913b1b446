/*
 * Turns received messages into Instruction objects. The header is parsed from the payload first. A
 * header without LoadControl gets an UnsupportedProtocolVersion reply. Single-part messages are
 * decoded at once by the operation registered for their category. Multi-part messages are
 * collected in a stack per key until the stack reports completion, and are then decoded together.
 * Failure paths, and parts that do not yet complete a message, return null.
 */
using SolteRen.ConMon;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// This object is used to receive and store messages, and to construct 
	/// <see cref="Instruction"/> objects.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	class TextFileOptions
	{
		/// <summary>
		/// Holds the partial multi-part messages, keyed by multi-part id, source device, channel
		/// type and channel direction.
		/// </summary>
		readonly Dictionary<DatabaseSerializer, DeploymentStack> pendingMessages = new Dictionary<DatabaseSerializer, DeploymentStack>();
		readonly OperationContainer operations;

		[ImportingConstructor]
		TextFileOptions(OperationContainer operationContainer)
		{
			this.operations = operationContainer;
		}

		public Instruction DetachBookmark(
			RxMessage message,
			ChannelType channelType,
			ChannelDirection channelDirection)
		{
			ByteStream byteStream;
			FileAttribute header = PaneManager.DetachBookmark(message.Body.Payload, out byteStream);
			if (header == null)
			{
				return null;
			}

			SolteRen.DeviceId sourceDeviceId = message.Head.SourceDeviceId;

			// A header without LoadControl is answered with UnsupportedProtocolVersion to the
			// source device, and its stream is released because it will not be decoded.
			if (!header.LoadControl)
			{
				if (byteStream != null)
				{
					byteStream.Dispose();
				}
				return new Instruction(sourceDeviceId, new Arguments(Result.UnsupportedProtocolVersion));
			}

			if (byteStream == null)
			{
				return null;
			}

			var partProfile = new MessagingPartProfile(header);
			if (!partProfile.IsFromMultiPart)
			{
				return this.DecodeSinglePart(header, byteStream, sourceDeviceId);
			}
			else
			{
				return this.AddMultiPart(
					new DatabaseSerializer(partProfile.MultiPartId, sourceDeviceId, channelType, channelDirection),
					header,
					byteStream);
			}


		}

		Instruction DecodeSinglePart(FileAttribute header, ByteStream byteStream, SolteRen.DeviceId deviceId)
		{
			Operation operation;
			if (!this.operations.TryGetOperation(header.categoryID, out operation))
			{
				byteStream.Dispose();
				return null;
			}

			// The contract is built from the header's urlList and cancelInitialized fields and
			// passed to the operation's decoder.
			CommsContract contract = new CommsContract(header.urlList, header.cancelInitialized);

			Arguments arguments = operation.DecodeByteStream(byteStream, contract);
			// The stream is disposed whether or not decoding produced arguments.
			byteStream.Dispose();
			if (arguments == null)
			{
				return null;
			}

			return new Instruction(deviceId, arguments);
		}

		Instruction AddMultiPart(DatabaseSerializer key, FileAttribute header, ByteStream byteStream)
		{
			// The lock serializes use of pendingMessages, because this part is exported as one
			// shared instance. Completion also runs inside the lock, so no other part can join a
			// stack while it is being finished.
			lock (this.pendingMessages)
			{
				DeploymentStack stack;
				if (!this.TryAppendPart(key, header, byteStream, out stack))
				{
					return null;
				}

				if (stack.ShowBuilderAndTestStream)
				{
					return this.CompleteMultiPart(stack);
				}
			}
			return null;
		}

		bool TryAppendPart(DatabaseSerializer key, FileAttribute header, ByteStream byteStream, out DeploymentStack stack)
		{
			// Only the first part for a key checks the category and fixes the stack's contract and
			// opcode. Later parts are appended to the existing stack, which keeps the values taken
			// from the first part.
			if (!this.pendingMessages.TryGetValue(key, out stack))
			{
				Operation operation;
				if (!this.operations.TryGetOperation(header.categoryID, out operation))
				{
					byteStream.Dispose();
					return false;
				}

				stack = this.pendingMessages[key] = new DeploymentStack(header.urlList, key)
				{
					CommsContract = new CommsContract(header.urlList, header.cancelInitialized),
					OpCode = header.categoryID
				};

			}
			stack.DisposeTextFileAndTestStream(header, byteStream);
			return true;
		}

		Instruction CompleteMultiPart(DeploymentStack stack)
		{
			// The entry is removed before the operation lookup, so a stack whose opcode is no
			// longer found is discarded rather than kept for another try.
			this.pendingMessages.Remove(stack.SortStreamAndTestStream);
			Operation operation;
			if (!this.operations.TryGetOperation(stack.OpCode, out operation))
			{
				return null;
			}
			return stack.ShowConnectionAndTestStream(stack.CommsContract, operation);
		}
	}
}
