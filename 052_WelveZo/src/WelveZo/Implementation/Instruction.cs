/*
 * Decodes incoming device message payloads into Instruction objects. IncreaseSolution reads a
 * big-endian message header (LineLoaderSymbolSite) and resolves the operation from its opcode. It
 * then decodes the body at once or, for multi-part messages, buffers each part per device in an
 * EmulatorSerializerSymbolSite until every part has arrived. DecodeBody walks the concatenated
 * body as a sequence of parameter records, each introduced by a SymbolStreamSymbolSite header,
 * checking checksums and decoding values into per-parameter lists. Pending parts live in a single
 * shared instance guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
	
	/// <summary>
	/// Header of one parameter record in a message body. When read from a stream it consumes, in
	/// order, the parameter id, an optional legacy version word, an optional result code, the size
	/// in 32-bit words and an optional checksum, all big-endian.
	/// </summary>
	internal class SymbolStreamSymbolSite
	{
		/// <summary>
		/// ConnectNode writes this value in place of the legacy version word; the word read from a
		/// stream is discarded.
		/// </summary>
		private const uint LegacyParameterVersionValue = 1u;

		
		private readonly ParameterId parameterId;

		
		private readonly ResultCode resultCode;

		
		private readonly uint size;

		
		private readonly uint checksum;

		
		private readonly bool hasLegacyParameterVersion;

		
		internal SymbolStreamSymbolSite(ParameterId parameterId, ResultCode resultCode, uint size, uint checksum, bool hasLegacyParameterVersion)
		{
			this.parameterId = parameterId;
			this.resultCode = resultCode;
			this.size = size;
			this.checksum = checksum;
			this.hasLegacyParameterVersion = hasLegacyParameterVersion;
		}

		
		internal SymbolStreamSymbolSite(ParameterId parameterId, uint size, uint checksum, bool hasLegacyParameterVersion) : this(parameterId, default(ResultCode), size, checksum, hasLegacyParameterVersion)
		{
		}

		
		/// <summary>
		/// A record counts as an update header when it has the default parameter id and the
		/// operation's default result is Update. Records that come after an update header, and are
		/// not one themselves, carry no result code and no checksum.
		/// </summary>
		internal SymbolStreamSymbolSite(BinaryReader reader, Version protocolVersion, Operation operation, bool afterUpdateHeader)
		{
			PriroraAssert.Assert(reader != null);
			this.parameterId = (ParameterId)(int)BinaryReaderHelpers.ReadUInt32BigEndian(reader);
			bool isUpdateHeader = (!(operation is ParameterOperation parameterOperation) ? default(Result) : parameterOperation.DefaultResult) == Result.Update && ParameterId == default(ParameterId);
			bool omitsChecksum = !isUpdateHeader & afterUpdateHeader;
			hasLegacyParameterVersion = ProtocolVersioning.VersionHasLegacyParameterVersioning(protocolVersion);
			if (HasLegacyParameterVersion)
			{
				// The legacy version word is skipped rather than stored.
				reader.BaseStream.Seek(4L, SeekOrigin.Current);
			}
			this.resultCode = default(ResultCode);
			if ((operation as ParameterOperation)?.ContainsResultCode == true && !omitsChecksum)
			{
				this.resultCode = (ResultCode)(int)BinaryReaderHelpers.ReadUInt32BigEndian(reader);
			}
			this.size = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
			// An omitted checksum is recorded as zero, and DecodeBody does not verify it for these
			// records.
			checksum = (omitsChecksum ? 0u : BinaryReaderHelpers.ReadUInt32BigEndian(reader));
		}

		
		internal ParameterId ParameterId => parameterId;

		
		internal ResultCode ResultCode => resultCode;

		
		internal uint Size => size;

		
		internal uint Checksum => checksum;

		
		internal bool HasLegacyParameterVersion => hasLegacyParameterVersion;

		
		/// <summary>
		/// Re-emits the header as words in stream order. The result code is not included, and a
		/// legacy header gets the fixed value 1 rather than the word that was read.
		/// </summary>
		internal IEnumerable<uint> ConnectNode
		{
			get
			{
				yield return (uint)ParameterId;
				if (HasLegacyParameterVersion)
				{
					yield return LegacyParameterVersionValue;
				}
				yield return Size;
				yield return Checksum;
			}
		}
	}

	
	/// <summary>
	/// Message header: protocol version, then the device contract version only when the protocol
	/// version supports it, then multi-part id, total, index and opcode, each a big-endian 32-bit
	/// word.
	/// </summary>
	internal class LineLoaderSymbolSite
	{
		
		private readonly Version protocolVersion;

		
		private readonly Version deviceContractVersion;

		
		private uint multiPartId;

		
		private uint multiPartTotal;

		
		private uint multiPartIndex;

		
		private readonly uint opCode;

		
		private readonly bool hasLegacyParameterVersion;

		
		internal LineLoaderSymbolSite(Version protocolVersion, Version deviceContractVersion, uint multiPartId, uint multiPartTotal, uint multiPartIndex, uint opCode, bool hasLegacyParameterVersion)
		{
			this.protocolVersion = protocolVersion;
			this.deviceContractVersion = deviceContractVersion;
			MultiPartId = multiPartId;
			MultiPartTotal = multiPartTotal;
			MultiPartIndex = multiPartIndex;
			this.opCode = opCode;
			this.hasLegacyParameterVersion = hasLegacyParameterVersion;
		}

		
		internal LineLoaderSymbolSite(Version protocolVersion, Version deviceContractVersion, uint opCode, bool hasLegacyParameterVersion)
			: this(protocolVersion, deviceContractVersion, 0u, 0u, 0u, opCode, hasLegacyParameterVersion)
		{
		}

		
		/// <summary>
		/// This constructor leaves hasLegacyParameterVersion false. deviceContractVersion stays
		/// Version.None when the protocol has no device contract versioning.
		/// </summary>
		internal LineLoaderSymbolSite(BinaryReader reader)
		{
			PriroraAssert.Assert(reader != null);
			this.protocolVersion = ActivatorTreeSymbolSite.SaveStream(BinaryReaderHelpers.ReadUInt32BigEndian(reader));
			bool hasDeviceContractVersion = ProtocolVersioning.VersionHasDeviceContractVersioning(ProtocolVersion);
			deviceContractVersion = Version.None;
			if (hasDeviceContractVersion)
			{
				deviceContractVersion = ActivatorTreeSymbolSite.SaveStream(BinaryReaderHelpers.ReadUInt32BigEndian(reader));
			}
			MultiPartId = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
			MultiPartTotal = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
			MultiPartIndex = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
			opCode = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
		}

		
		internal Version ProtocolVersion => protocolVersion;

		
		internal Version DeviceContractVersion => deviceContractVersion;

		
		internal uint MultiPartId
		{
			get
			{
				return multiPartId;
			}
			set
			{
				multiPartId = value;
			}
		}

		
		internal uint MultiPartTotal
		{
			get
			{
				return multiPartTotal;
			}
			set
			{
				multiPartTotal = value;
			}
		}

		
		internal uint MultiPartIndex
		{
			get
			{
				return multiPartIndex;
			}
			set
			{
				multiPartIndex = value;
			}
		}

		
		internal uint OpCode => opCode;

		
		internal bool HasLegacyParameterVersion => hasLegacyParameterVersion;

		
		/// <summary>
		/// Equals the number of words UncheckAssembly yields: 6 when the device contract word is
		/// included, 5 without it.
		/// </summary>
		internal uint ChangeCommand
		{
			get
			{
				if (!HasLegacyParameterVersion)
				{
					return 5u;
				}
				return 6u;
			}
		}

		
		/// <summary>
		/// Header words in stream order; here the device contract word is emitted according to
		/// HasLegacyParameterVersion.
		/// </summary>
		internal IEnumerable<uint> UncheckAssembly
		{
			get
			{
				yield return ActivatorTreeSymbolSite.TogglePlugin(ProtocolVersion);
				if (HasLegacyParameterVersion)
				{
					yield return ActivatorTreeSymbolSite.TogglePlugin(DeviceContractVersion);
				}
				yield return MultiPartId;
				yield return MultiPartTotal;
				yield return MultiPartIndex;
				yield return OpCode;
			}
		}
	}

	
	/// <summary>
	/// Collects the bodies of one multi-part message, one slot per part index; a slot stays null
	/// until its part arrives.
	/// </summary>
	internal class EmulatorSerializerSymbolSite
	{
		
		private readonly uint multiPartId;

		
		private readonly IEnumerable<byte>[] bodies;

		
		internal EmulatorSerializerSymbolSite(uint multiPartId, uint partCount)
		{
			this.multiPartId = multiPartId;
			this.bodies = new IEnumerable<byte>[partCount];
		}

		
		internal uint MultiPartId => multiPartId;

		
		internal IEnumerable<byte>[] Bodies => bodies;

		
		/// <summary>
		/// True once every slot is filled, so parts may arrive in any order.
		/// </summary>
		internal bool ChangeMemory => Bodies.All((IEnumerable<byte> body) => body != null);

		
		/// <summary>
		/// Out-of-range indexes are ignored, and a repeated index keeps the first body received.
		/// </summary>
		internal void RebuildPath(uint index, IEnumerable<byte> body)
		{
			if (index < Bodies.Length && Bodies[index] == null)
			{
				Bodies[index] = body;
			}
		}
	}

	
	/// <summary>
	/// Process-wide decoder holding the multi-part buffers, keyed first by source device and then
	/// by multi-part id.
	/// </summary>
	internal class SymbolHelperSymbolSite
	{
		
		private readonly Dictionary<DeviceId, List<EmulatorSerializerSymbolSite>> pendingParts = new Dictionary<DeviceId, List<EmulatorSerializerSymbolSite>>();

		
		/// <summary>
		/// Guards pendingParts; every read and write of it in IncreaseSolution happens under this
		/// lock.
		/// </summary>
		private readonly object syncRoot = new object();

		
		
		private SymbolHelperSymbolSite()
		{
		}

		
		/// <summary>
		/// Lazy creates the single instance on the first access of RebuildPath.
		/// </summary>
		private static readonly Lazy<SymbolHelperSymbolSite> instance = new Lazy<SymbolHelperSymbolSite>(() => new SymbolHelperSymbolSite());

		
		public static SymbolHelperSymbolSite RebuildPath => instance.Value;

		
		/// <summary>
		/// Decodes a received message using its payload and the source device id from its head.
		/// </summary>
		public Instruction DisconnectBitmap(SolteRen.ConMon.RxMessage message, ChannelType channelType, ChannelDirection channelDirection)
		{
			PriroraAssert.Assert(message != null);
			return IncreaseSolution(message.Body.Payload, message.Head.SourceDeviceId, channelType, channelDirection);
		}

		
		/// <summary>
		/// Number of words a trailing result code takes after each decoded value: 1 when the
		/// operation carries result codes, else 0.
		/// </summary>
		private uint ResultCodeWordCount(Operation operation)
		{
			if ((operation as ParameterOperation)?.ContainsResultCode != true)
			{
				return 0u;
			}
			return 1u;
		}

		
		/// <summary>
		/// A channel number takes precedence over an ownership domain; with neither, a plain
		/// ParameterData is made.
		/// </summary>
		private ParameterData CreateParameterData(ParameterDereferencer dereferencer, ResultCode resultCode, object data)
		{
			if (dereferencer.ChannelNumber.HasValue)
			{
				return new ParameterChannelData(resultCode, dereferencer.ChannelNumber, data);
			}
			if (dereferencer.OwnershipDomain != null)
			{
				return new OwnershipDomainData(dereferencer.OwnershipDomain, resultCode, data);
			}
			return new ParameterData(resultCode, data);
		}

		
		/// <summary>
		/// Reads size words to compute the checksum, then seeks back so the reader is left at the
		/// start of the record body for decoding. For example, size 3 reads 12 bytes and then seeks
		/// back 12.
		/// </summary>
		private bool HasBadChecksum(BinaryReader reader, uint size, uint checksum)
		{
			uint[] words = new uint[size];
			for (int i = 0; i < size; i++)
			{
				words[i] = BinaryReaderHelpers.ReadUInt32BigEndian(reader);
			}
			reader.BaseStream.Seek(-(size * 4u), SeekOrigin.Current);
			return ProcessQueueSymbolSite.TogglePlugin(words) != checksum;
		}

		
		/// <summary>
		/// Concatenates all part bodies into one buffer and reads records until the buffer is
		/// exhausted. It returns on the first oversize or bad-checksum record, without any of the
		/// data decoded so far.
		/// </summary>
		private Instruction DecodeBody(DeviceId deviceId, CommsContract commsContract, Operation operation, params IEnumerable<byte>[] bodies)
		{
			MemoryStream input = new MemoryStream(bodies.SelectMany((IEnumerable<byte> body) => body).ToArray(), false);
			BinaryReader reader = new BinaryReader(input);
			Result defaultResult = (operation as ParameterOperation)?.DefaultResult ?? default(Result);
			Dictionary<ParameterId, List<ParameterData>> dictionary = new Dictionary<ParameterId, List<ParameterData>>();
			bool afterUpdateHeader = false;
			while (input.Position < input.Length)
			{
				SymbolStreamSymbolSite symbolStreamSymbolSite = new SymbolStreamSymbolSite(reader, commsContract.ProtocolVersion, operation, afterUpdateHeader);
				// Sizes are in words. A size over MaxStaticSizeBytes * 400 is rejected as corrupt
				// before any body bytes are read, which also bounds the array HasBadChecksum
				// allocates.
				if (symbolStreamSymbolSite.Size > MessagePayload.MaxStaticSizeBytes * 4 * 100)
				{
					return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt, null));
				}
				bool isUpdateHeader = defaultResult == Result.Update && symbolStreamSymbolSite.ParameterId == default(ParameterId);
				// Byte offset where this record's body ends; for example, size 3 gives Position +
				// 12.
				long end = input.Position + symbolStreamSymbolSite.Size * 4;
				// The checksum is verified unless the record follows an update header and is not
				// one itself, which matches the records whose header omitted it.
				if (!(!isUpdateHeader && afterUpdateHeader) && HasBadChecksum(reader, symbolStreamSymbolSite.Size, symbolStreamSymbolSite.Checksum))
				{
					return new Instruction(deviceId, new Arguments(Result.BadChecksum, null));
				}
				if (ParameterIdHelpers.IsDefined(symbolStreamSymbolSite.ParameterId))
				{
					// A list is created for every defined parameter id, so such a parameter
					// appears in the result even when no entries are decoded for it.
					if (!dictionary.TryGetValue(symbolStreamSymbolSite.ParameterId, out List<ParameterData> value))
					{
						value = new List<ParameterData>();
						dictionary.Add(symbolStreamSymbolSite.ParameterId, value);
					}
					// Operations that are not a ParameterOperation are treated as carrying
					// parameter data.
					if (((operation as ParameterOperation)?.ContainsParameterData ?? true) && !isUpdateHeader)
					{
						TypeCodec typeCodec = DatabaseAttributeSymbolSite.RebuildPath.DisposeFunction(symbolStreamSymbolSite.ParameterId);
						// A record body can hold several entries. Each entry is a dereferencer, a
						// value and, when present, a result code, and they are read until the
						// record end.
						while (input.Position < end)
						{
							ResultCode resultCode = symbolStreamSymbolSite.ResultCode;
							ParameterDereferencer dereferencer = new ParameterDereferencer(reader, symbolStreamSymbolSite.ParameterId);
							object data = null;
							// The codec gets the record's remaining words minus the trailing
							// result code word. For example, with 12 bytes left and result codes
							// present, wordCount is 3 - 1 = 2.
							uint wordCount = (uint)((end - input.Position) / 4) - ResultCodeWordCount(operation);
							data = typeCodec.Decode(reader, wordCount);
							if ((operation as ParameterOperation)?.ContainsResultCode == true)
							{
								// A per-entry result code replaces the one taken from the record
								// header.
								resultCode = (ResultCode)(int)BinaryReaderHelpers.ReadUInt32BigEndian(reader);
							}
							value.Add(CreateParameterData(dereferencer, resultCode, data));
						}
					}
					else if (!isUpdateHeader)
					{
						// The body of a defined id whose data is not decoded is skipped. For an
						// update header with a defined id, no body bytes are consumed, so the next
						// header is read right after it.
						reader.BaseStream.Seek(symbolStreamSymbolSite.Size * 4, SeekOrigin.Current);
					}
				}
				else
				{
					// Records with undefined parameter ids are skipped by their size.
					reader.BaseStream.Seek(symbolStreamSymbolSite.Size * 4, SeekOrigin.Current);
				}
				// Once an update header has been seen, every later record is read in the
				// checksum-less form.
				afterUpdateHeader |= isUpdateHeader;
			}
			// Each parameter becomes one ParameterStateCollection, and the operation's default
			// result is the overall result.
			Arguments arguments = new Arguments(defaultResult, dictionary.Select((KeyValuePair<ParameterId, List<ParameterData>> entry) => new ParameterStateCollection(entry.Key, entry.Value)))
			{
				CommsContract = commsContract
			};
			return new Instruction(deviceId, arguments);
		}

		
		/// <summary>
		/// Returns null while a multi-part message is incomplete, or when the part index is not
		/// below the part total.
		/// </summary>
		public Instruction IncreaseSolution(MessagePayload messagePayload, DeviceId deviceId, ChannelType channelType, ChannelDirection channelDirection)
		{
			HeaderScope scope = new HeaderScope();
			PriroraAssert.Assert(messagePayload != null, "messagePayload is null");
			PriroraAssert.Assert(deviceId != null, "deviceId is null");
			MemoryStream input = new MemoryStream(messagePayload.Data, false);
			BinaryReader reader = new BinaryReader(input);
			// Reading the header leaves the stream at the start of the body.
			scope.Header = new LineLoaderSymbolSite(reader);
			if (!ProtocolVersioning.VersionIsComprehensible(scope.Header.ProtocolVersion))
			{
				return new Instruction(deviceId, new Arguments(Result.UnsupportedProtocolVersion, null));
			}
			if (!OperationContainer.Instance.TryGetOperation(scope.Header.OpCode, out Operation operation))
			{
				return new Instruction(deviceId, new Arguments(Result.DataAssumedCorrupt, null));
			}
			CommsContract commsContract = new CommsContract(scope.Header.ProtocolVersion, scope.Header.DeviceContractVersion);
			// Skip is deferred: the bytes after the header are taken from the payload array only
			// when DecodeBody enumerates the body.
			IEnumerable<byte> body = messagePayload.Data.Skip((int)input.Position);
			Instruction result = null;
			// A part total of zero marks a single-part message.
			if (scope.Header.MultiPartTotal == 0)
			{
				result = DecodeBody(deviceId, commsContract, operation, body);
			}
			else if (scope.Header.MultiPartIndex < scope.Header.MultiPartTotal)
			{
				// Parts of different messages from the same device are told apart by their
				// multi-part id.
				lock (syncRoot)
				{
					if (!pendingParts.TryGetValue(deviceId, out List<EmulatorSerializerSymbolSite> value))
					{
						value = new List<EmulatorSerializerSymbolSite>();
						pendingParts.Add(deviceId, value);
					}
					EmulatorSerializerSymbolSite emulatorSerializerSymbolSite = value.FirstOrDefault(scope.IsSameMessage);
					if (emulatorSerializerSymbolSite == null)
					{
						emulatorSerializerSymbolSite = new EmulatorSerializerSymbolSite(scope.Header.MultiPartId, scope.Header.MultiPartTotal);
						value.Add(emulatorSerializerSymbolSite);
					}
					emulatorSerializerSymbolSite.RebuildPath(scope.Header.MultiPartIndex, body);
					if (emulatorSerializerSymbolSite.ChangeMemory)
					{
						// Decoding runs while the lock is held, with the parts in index order.
						result = DecodeBody(deviceId, commsContract, operation, emulatorSerializerSymbolSite.Bodies);
						// The completed buffer is matched by id through IsSameMessageWithArgument,
						// whose argument is unused. The device's list is removed once it is empty.
						value.Remove<EmulatorSerializerSymbolSite, object>(null, scope.IsSameMessageWithArgument);
						if (!value.Any())
						{
							pendingParts.Remove(deviceId);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Carries the current header so the predicates can compare buffered parts against its
		/// multi-part id.
		/// </summary>
		private sealed class HeaderScope
		{
			public LineLoaderSymbolSite Header;

			internal bool IsSameMessage(EmulatorSerializerSymbolSite part)
			{
				return part.MultiPartId == Header.MultiPartId;
			}

			internal bool IsSameMessageWithArgument(EmulatorSerializerSymbolSite part, object argument)
			{
				return part.MultiPartId == Header.MultiPartId;
			}
		}
	}
}
