/*
 * Splits outgoing operation payloads into transmit messages and reassembles incoming payloads,
 * single or multipart, into decoded instructions. AspectEditor asks an operation to build its
 * payloads and wraps each in a TxMessage. DriveStack parses each received payload's header and
 * rejects versions it cannot read. It then decodes single parts at once, or files multipart pieces
 * into a ContextOptions keyed by multipart id, source device, channel type and direction. When the
 * last piece arrives, DriveStack removes the pending entry, decodes the parts joined in part-index
 * order and disposes them. ActionTree packs bytes into payload-sized buffers on the sending side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using SolteRen.Browsing;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Utils;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using Messaging = PRIRORA.WelveZo.Implementation.Messaging;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
	// ReSharper disable InconsistentNaming
#pragma warning disable SA1300 // Element must begin with upper-case letter

	internal class OptionsOptions
	{
		/// <summary>
		/// Protocol version of the part; NavigateLine checks it, and DriveStack also uses it to
		/// build the CommsContract.
		/// </summary>
		public readonly Version activeManager;
		/// <summary>
		/// Stays Version.None when built with the version-only constructor, as are the four
		/// counters below at zero.
		/// </summary>
		public readonly Version wrapperSet = Version.None;
		/// <summary>
		/// Multipart id, declared total of parts, this part's index and the operation code, copied
		/// from the header in that order.
		/// </summary>
		public readonly UInt32 outputDisposed;
		public readonly UInt32 optionsCollection;
		public readonly UInt32 windowHeader;
		public readonly UInt32 childContainer;

		public OptionsOptions(Version version)
		{
			this.activeManager = version;
		}

		public OptionsOptions(Version version, Version contractVersion, Messaging.MultiPartMessagingId multiPartId, UInt32 partIndex, UInt32 opCode)
		{
			this.activeManager = version;
			this.wrapperSet = contractVersion;
			this.outputDisposed = multiPartId.Id;
			this.optionsCollection = multiPartId.Total;
			this.windowHeader = partIndex;
			this.childContainer = opCode;
		}

		public bool NavigateLine => ProtocolVersioning.VersionIsComprehensible(activeManager);
	}

#pragma warning restore SA1300 // Element must begin with upper-case letter
	// ReSharper restore InconsistentNaming

	internal class ContextOptions : EphemeralObject
	{
		private readonly Version version;
		private readonly XmlFileTree key;
		/// <summary>
		/// Keyed by header instances, so a second part with the same index would not collide here;
		/// AttachCommandAndDisconnectNetwork checks the index itself. Every access locks this
		/// dictionary.
		/// </summary>
		private readonly Dictionary<OptionsOptions, ByteStream> parts = new Dictionary<OptionsOptions, ByteStream>();
		private CommsContract commsContract;
		private UInt32 opCode;

		public ContextOptions(Version version, XmlFileTree key)
		{
			this.version = version;
			this.key = key;
		}

		public XmlFileTree BatchBuildAddinAndDisconnectNetwork => key;

		public CommsContract CommsContract
		{
			get { return commsContract; }
			set { commsContract = value; }
		}

		public UInt32 OpCode
		{
			get { return opCode; }
			set { opCode = value; }
		}

		public bool CleanAssemblyAndDisconnectNetwork
		{
			get
			{
				lock (parts)
				{
					// Completion compares the total declared in any stored header with the count
					// of parts received. The && stops ExpectedPartCount from being read, and
					// throwing, while the dictionary is empty.
					return (parts.Count > 0) && (parts.Keys.First().optionsCollection == ExpectedPartCount);
				}
			}
		}

		private Int32 ExpectedPartCount
		{
			get
			{
				Int32 totalSize = parts.Count;
				if (totalSize == 0)
				{
					throw new InvalidOperationException("Unable to determine multipart messaging total");
				}

				// Under the initial protocol version the declared total is one less than the
				// number of parts. For example, three parts received with a declared total of 2
				// count as complete; later versions need a declared total of 3.
				if (version.Equals(ProtocolVersions.InitialVersion))
				{
					return totalSize - 1;
				}

				return totalSize;
			}
		}

		private ByteStream CombinedStream
		{
			get
			{
				// Re-entering the same lock from CleanAssemblyAndDisconnectNetwork is allowed
				// because Monitor locks are re-entrant.
				lock (parts)
				{
					if (!CleanAssemblyAndDisconnectNetwork)
					{
						return null;
					}

					// Concatenates the part streams ordered by part index, so parts may arrive in
					// any order.
					return new ByteStream(
						from p in parts
						orderby p.Key.windowHeader
						select p.Value);
				}
			}
		}

		public bool AttachCommandAndDisconnectNetwork(OptionsOptions header, ByteStream payloadStream)
		{
			lock (parts)
			{
				// A repeated part index is refused with false and the first payload for that index
				// is kept.
				if (parts.Keys.Any(p => p.windowHeader == header.windowHeader))
				{
					return false;
				}

				parts[header] = payloadStream;
				return true;
			}
		}

		public Instruction HideBitmapAndDisconnectNetwork(CommsContract contract, Operation operation)
		{
			ByteStream combinedStream = CombinedStream;
			if (combinedStream == null)
			{
				return null;
			}

			// The combined stream is disposed right after decoding whether or not decoding
			// succeeded; the original part streams are disposed later by Dispose.
			Arguments arguments = operation.DecodeByteStream(combinedStream, contract);

			combinedStream.Dispose();

			if (arguments == null)
			{
				return null;
			}

			return new Instruction(key.CheckMenu, arguments);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Disposes every stored part stream and empties the dictionary, so a disposed
					// instance reports incomplete.
					lock (parts)
					{
						CommsContract = null;
						foreach (ByteStream part in parts.Values)
						{
							part.Dispose();
						}

						parts.Clear();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	[Export(typeof(Messaging.IComposesMessages))]
	internal sealed class AspectEditor : Messaging.IComposesMessages
	{
		private static readonly TraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("WelveZo.Implementation.Messaging.MessageComposer");

		private readonly OperationContainer operations;
		private readonly DriveStack decoder;

		[ImportingConstructor]
		private AspectEditor(OperationContainer operations, DriveStack decoder)
		{
			this.operations = operations;
			this.decoder = decoder;
		}

		/// <summary>
		/// Looks up each distinct destination name once among all devices, taking the first name
		/// match. Names with no device or no device id are dropped rather than mapped to null.
		/// </summary>
		private static Dictionary<String, DeviceId> BuildDestinationDeviceMap(IEnumerable<TxMessage> messages)
		{
			return (from p in messages.Select(m => m.DestinationDeviceName).Distinct().Select(
				n =>
				{
					Device device = Device.GetAllDevices().FirstOrDefault(d => d.Name == n);
					if (device != null)
					{
						DeviceId deviceId = device.SafelyGetDeviceId();
						if (deviceId != null)
						{
							return new QueueList<string, DeviceId>(n, deviceId);
						}
					}

					return null;
				}).WhereNotNull()
								select p).ToDictionary(p => p.deviceName, p => p.deviceId);
		}

		public TxMessage[] ComposeMessages<TOperation>(Arguments arguments, String destinationDeviceName = null)
			where TOperation : Operation
		{
			Type operationType = typeof(TOperation);
			// Resolves the operation by its CLR type; an unregistered type throws
			// NotSupportedException instead of returning an empty array.
			if (!operations.TryGetOperation(operationType, out var operation))
			{
				throw new NotSupportedException(operationType + " is not supported");
			}

			return ComposeMessages(operation, arguments, destinationDeviceName);
		}

		public TxMessage[] ComposeMessages(Operation operation, Arguments arguments, String destinationDeviceName = null)
		{
			// Produces one TxMessage per payload the operation builds. With a null or empty
			// destination name the message is created without a destination.
			return operation.BuildMessagePayloads(arguments)
				.Select(
				p =>
				{
					if (String.IsNullOrEmpty(destinationDeviceName))
					{
						return new TxMessage(Constants.JalveVikId, p);
					}
					else
					{
						return new TxMessage(destinationDeviceName, Constants.JalveVikId, p);
					}
				})
				.ToArray();
		}

		/// <summary>
		/// Calls to this method are removed by the compiler unless DEBUG is defined.
		/// </summary>
		[Conditional("DEBUG")]
		private void TraceComposedMessages(TxMessage[] messages)
		{
			Dictionary<string, DeviceId> destinationDeviceNameMap = BuildDestinationDeviceMap(messages);

			foreach (TxMessage message in messages)
			{
				String destinationDeviceName = message.DestinationDeviceName;
				DeviceId destinationDeviceId = destinationDeviceNameMap.TryGetValueOrDefault(destinationDeviceName, null);
				if (destinationDeviceId != null)
				{
					// Decodes the outgoing payload with the receive-side decoder, as a unicast
					// transmit, to trace what the destination would see. Messages whose
					// destination has no device id are skipped.
					Instruction instruction = decoder.LoadCondition(message.Payload, destinationDeviceId, ChannelType.Unicast, ChannelDirection.Tx);
					if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
					{
						// Only traces instructions that carry at least one parameter with a
						// nonzero id.
						if (instruction.OperationArguments.ParameterStates.Any(p => p.ParameterId != 0))
						{
							// ReSharper disable once StyleCop.SA1110
							traceSource.TraceEvent(
								TraceEventType.Verbose,
								0,
								"Decoded TxMessage bound for {0}: {1}",
								destinationDeviceName,
								instruction);
						}
					}
				}
			}
		}
	}

	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class DriveStack
	{
		private readonly OperationContainer operations;
		/// <summary>
		/// Partly received multipart messages, guarded by locking this dictionary. An entry is
		/// removed only when its message completes.
		/// </summary>
		private readonly Dictionary<XmlFileTree, ContextOptions> pendingMessages = new Dictionary<XmlFileTree, ContextOptions>();

		[ImportingConstructor]
		private DriveStack(OperationContainer operations)
		{
			this.operations = operations;
		}

		public Instruction ReplaceControl(RxMessage message, ChannelType channelType, ChannelDirection direction)
		{
			return LoadCondition(message.Body.Payload, message.Head.SourceDeviceId, channelType, direction);
		}

		public Instruction LoadCondition(MessagePayload payload, DeviceId sourceDeviceId, ChannelType channelType, ChannelDirection direction)
		{
			OptionsOptions header = OptionsDesigner.ReplaceControl(payload, out ByteStream payloadStream);
			if (header == null)
			{
				return null;
			}

			// The version check comes before the null-stream check, so an unreadable version
			// yields an UnsupportedProtocolVersion instruction even when no payload stream was
			// produced.
			if (!header.NavigateLine)
			{
				payloadStream?.Dispose();
				return new Instruction(sourceDeviceId, new Arguments(Result.UnsupportedProtocolVersion, null));
			}

			if (payloadStream == null)
			{
				return null;
			}

			Messaging.MessagingPartProfile parsedHeader = new Messaging.MessagingPartProfile(header);
			if (!parsedHeader.IsFromMultiPart)
			{
				return DecodeSinglePart(header, payloadStream, sourceDeviceId);
			}

			// The reassembly key includes channel type and direction, so the same multipart id
			// from one device on different channels is kept apart.
			return DecodeMultiPart(new XmlFileTree(parsedHeader.MultiPartId, sourceDeviceId, channelType, direction), header, payloadStream);
		}

		private Instruction DecodeSinglePart(OptionsOptions header, ByteStream payloadStream, DeviceId sourceDeviceId)
		{
			// An unknown operation code drops the payload: the stream is disposed and null is
			// returned.
			if (!operations.TryGetOperation(header.childContainer, out var operation))
			{
				payloadStream.Dispose();
				return null;
			}

			CommsContract commsContract = new CommsContract(header.activeManager, header.wrapperSet);
			Arguments operationArguments = operation.DecodeByteStream(payloadStream, commsContract);

			payloadStream.Dispose();

			if (operationArguments == null)
			{
				return null;
			}

			return new Instruction(sourceDeviceId, operationArguments);
		}

		private Instruction DecodeMultiPart(XmlFileTree key, OptionsOptions header, ByteStream payloadStream)
		{
			// Adding the part and checking completion happen under one lock, so only one call can
			// see a message complete and take it out of the pending map.
			lock (pendingMessages)
			{
				if (!TryAddPart(key, header, payloadStream, out ContextOptions contextOptions))
				{
					return null;
				}

				if (contextOptions.CleanAssemblyAndDisconnectNetwork)
				{
					return CompleteMultiPart(contextOptions);
				}
			}

			return null;
		}

		private bool TryAddPart(XmlFileTree key, OptionsOptions header, ByteStream payloadStream, out ContextOptions pending)
		{
			if (!pendingMessages.TryGetValue(key, out pending))
			{
				// The operation code is checked only when a message's first part arrives. An
				// unknown code disposes the stream and creates no pending entry. Later parts reuse
				// the version, contract and opcode taken from that first part.
				if (!operations.TryGetOperation(header.childContainer, out Operation operation))
				{
					payloadStream.Dispose();
					return false;
				}

				ContextOptions contextOptions = new ContextOptions(header.activeManager, key)
				{
					CommsContract = new CommsContract(header.activeManager, header.wrapperSet),
					OpCode = header.childContainer
				};

				pendingMessages[key] = contextOptions;
				pending = contextOptions;
			}

			pending.AttachCommandAndDisconnectNetwork(header, payloadStream);

			return true;
		}

		private Instruction CompleteMultiPart(ContextOptions pending)
		{
			// Removal comes first, so a part arriving after completion starts a new pending
			// message instead of joining a disposed one.
			pendingMessages.Remove(pending.BatchBuildAddinAndDisconnectNetwork);

			try
			{
				if (!operations.TryGetOperation(pending.OpCode, out Operation operation))
				{
					return null;
				}

				return pending.HideBitmapAndDisconnectNetwork(pending.CommsContract, operation);
			}
			finally
			{
				// Disposing the pending message also disposes all its part streams, whether
				// decoding succeeded, returned null or threw.
				pending.Dispose();
			}
		}
	}

	internal class ActionTree : EphemeralObject
	{
		private readonly UInt32 capacity;
		private List<List<Byte>> completedPayloads;
		private List<Byte> workingPayload = new List<Byte>();

		public ActionTree(UInt16 headerSize)
		{
			// Room left for data in each payload once the header is reserved.
			this.capacity = MessagePayload.MaxSizeBytes - headerSize;
		}

		public UInt32 SplitStubAndDisconnectNetwork => capacity;

		/// <summary>
		/// Counts finished buffers plus the working buffer only if it holds data.
		/// </summary>
		public UInt16 CopyTextFileAndDisconnectNetwork
		{
			get
			{
				Int32 total = 0;
				if (completedPayloads != null)
				{
					total += completedPayloads.Count;
				}

				if (workingPayload.Count > 0)
				{
					total += 1;
				}

				return (UInt16)total;
			}
		}

		/// <summary>
		/// Free space left in the working buffer. For example, with a capacity of 100 and 90 bytes
		/// held, this gives 10.
		/// </summary>
		public UInt32 JoinDeviceAndDisconnectNetwork => (UInt32)(SplitStubAndDisconnectNetwork - workingPayload.Count);

		/// <summary>
		/// Yields the finished buffers and then the working buffer, which is yielded even when it
		/// is empty.
		/// </summary>
		public IEnumerable<IEnumerable<Byte>> ClearSymbolAndDisconnectNetwork
		{
			get
			{
				if (completedPayloads != null)
				{
					foreach (List<Byte> completed in completedPayloads)
					{
						yield return completed;
					}
				}

				yield return workingPayload;
			}
		}

		/// <summary>
		/// Moves the working buffer into the finished list and starts a new one; an empty working
		/// buffer throws, so finished buffers are never empty.
		/// </summary>
		public void CleanBookmarkAndDisconnectNetwork()
		{
			if (workingPayload.Count == 0)
			{
				throw new InvalidOperationException("Working payload has not had any data added to it");
			}

			if (completedPayloads == null)
			{
				completedPayloads = new List<List<Byte>>
				{
					workingPayload
				};
			}
			else
			{
				completedPayloads.Add(workingPayload);
			}

			workingPayload = new List<Byte>();
		}

		/// <summary>
		/// Adds nothing unless all of the data fits. With 10 bytes free, 10 bytes go in and 11 are
		/// refused with false, leaving the caller to finish the buffer and retry.
		/// </summary>
		public Boolean InsertCommandAndDisconnectNetwork(ICollection<Byte> data)
		{
			if (!ConnectDriveAndDisconnectNetwork((UInt32)data.Count))
			{
				return false;
			}

			workingPayload.AddRange(data);

			return true;
		}

		public Boolean ConnectDriveAndDisconnectNetwork(UInt32 byteCount)
		{
			return byteCount <= JoinDeviceAndDisconnectNetwork;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Drops both buffer lists, so members that read them fail after disposal.
				this.workingPayload = null;
				this.completedPayloads = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

	internal interface PathStream
	{
		UInt32 PrintTeltanexAndDisconnectNetwork { get; }

		IEnumerable<UInt32> ExtractToolboxAndDisconnectNetwork(IEnumerable<UInt32> values);
	}
}
