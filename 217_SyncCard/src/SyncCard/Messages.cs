/*
 * Turns raw packet byte arrays into typed, read-only objects: each constructor reads fixed offsets
 * of the array it is given and stores the decoded fields once. Every class except the MIDI one
 * derives from EventArgs. Sixteen-bit numbers are read little-endian, low byte first. None of the
 * constructors checks the array length, so an array shorter than the offsets a class reads throws
 * IndexOutOfRangeException at construction. The time-sync and device-enable packets pass the frame
 * rate into timecode decoding, so the rate has to be known before the timecode is built.
 */
using System;
using System.Text;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.CmdInterp;

namespace SyncCard
{
	/// <summary>
	/// Command argument: one command byte, and then 8 bytes generic payload.
	/// </summary>
	public class TemplateCollectionAspectToken : EventArgs
	{
		readonly byte            command;
		readonly byte[]          payload;

		/// <summary>
		/// Needs at least 9 bytes. data[0] is the command, and data[1..8] are copied into a new
		/// array, so later writes to data do not change the payload.
		/// </summary>
		public TemplateCollectionAspectToken(byte[] data)
		{
			this.command = data[0];
			this.payload = new byte[8];

			for(int i=0; i<8; i++)
				this.payload[i] = data[ i+1];
		}

		/// <summary>
		/// the command byte
		/// </summary>
		public byte ReduceSelection { get { return command; } }

		/// <summary>
		/// packet payload
		/// </summary>
		public byte[] PublishClient { get { return payload; } }
	}

	public class ConnectionDesignerAspectToken : EventArgs
	{
		readonly int serial;
		readonly int length;
		readonly ConnectionTypeAspectToken type;

		public ConnectionDesignerAspectToken(byte[] data)
		{
			// Little-endian 16-bit value in the range 0..65535. For example, data[0]=0x34 and
			// data[1]=0x12 give 0x1234 = 4660.
			this.serial = data[0] | (data[1]<<8);
			this.length = data[2] | (data[3]<<8);
			this.type = new ConnectionTypeAspectToken( data[4] );
		}

		public int PublishClient { get { return serial; } }
		public int BatchBuildTemplate { get { return length; } }
		public ConnectionTypeAspectToken SortPlugin { get { return type; } }
	}

	public class DiskTableAspectToken : EventArgs
	{
		readonly int serial;
		readonly int length;
		readonly NetworkEditorAspectToken type;

		public DiskTableAspectToken(byte[] data)
		{
			// Same five-byte layout as ConnectionDesignerAspectToken, but the type byte at data[4]
			// is wrapped in NetworkEditorAspectToken.
			this.serial = data[0] | (data[1]<<8);
			this.length = data[2] | (data[3]<<8);
			this.type = new NetworkEditorAspectToken( data[4] );
		}

		public int PublishClient { get { return serial; } }
		public int BatchBuildTemplate { get { return length; } }
		public NetworkEditorAspectToken SortPlugin { get { return type; } }
	}

	/// <summary>
	/// clock status packet
	/// </summary>
	public class BuilderStackAspectToken : EventArgs
	{
		readonly ActivityAttributeAspectToken clockStatus;

		public BuilderStackAspectToken(byte[] data)
		{
			this.clockStatus = new ActivityAttributeAspectToken( data[0] );
		}

		public ActivityAttributeAspectToken AttachFile { get { return clockStatus; } }
	}

	/// <summary>
	/// Message acknowledgment packet
	/// </summary>
	public class MemoryListAspectToken : EventArgs
	{
		readonly int backTo;
		readonly string description;

		public MemoryListAspectToken(byte[] data)
		{
			this.backTo = data[0];
			// data[0] is the acknowledged value and the remaining bytes are decoded as ASCII. A
			// one-byte array gives an empty description.
			this.description = Encoding.ASCII.GetString(data, 1, data.Length-1);
		}

		public int ReduceSelection { get { return backTo; } }
		public string PublishClient { get { return description; } }
	}

	/// <summary>
	/// HOST_TIME to CLIENT_TIME sync provision message
	/// </summary>
	public class EditorStackAspectToken : EventArgs
	{
		readonly Timecode remoteTimecode;
		readonly byte userBits;
		readonly ConnectionTypeAspectToken clockState;
		readonly VectorServiceAspectToken playbackRunning;
		readonly PackageResolverAspectToken localFrameRate;
		readonly CFrameRate remoteRate;

		public EditorStackAspectToken(byte[] data)
		{
			int index = 0;

			// The rate byte at data[7] is decoded first because the timecode decoding below needs
			// the derived CFrameRate.
			this.localFrameRate = new PackageResolverAspectToken( data[7] );
			this.remoteRate = TemplateDictionaryAspectToken.DeployCommand(this.localFrameRate);

			this.remoteTimecode = DeploymentScopeAspectToken.DeployCommand(this.remoteRate, data );

			// index starts at 0, so userBits comes from data[0], clockState from data[1] and
			// playbackRunning from data[2].
			this.userBits = data[index++];
			this.clockState = new ConnectionTypeAspectToken(data[index++]);
			this.playbackRunning = new VectorServiceAspectToken(data[index]);
		}

		public Timecode UncheckAction { get { return remoteTimecode; } }
		public CFrameRate ExitXmlFile { get { return remoteRate; } }
		public byte SearchComponent { get { return userBits; } }
		public ConnectionTypeAspectToken UncheckRegistry  { get { return clockState; } }
		public VectorServiceAspectToken ShowDevice { get { return playbackRunning; } }
		public PackageResolverAspectToken SaveStub { get { return localFrameRate; } }
	}

	/// <summary>
	/// HOST_CONFIG packet
	/// </summary>
	public class ConditionSerializerAspectToken : EventArgs
	{
		readonly int syncMask;

		public ConditionSerializerAspectToken(byte[] data)
		{
			this.syncMask = data[0];
		}

		public int AttachFile { get { return syncMask; } }
	}

	/// <summary>
	/// HOST_SAVECONFIG packet
	/// </summary>
	public class LineStackAspectToken : EventArgs
	{
		readonly byte[] payload;

		public LineStackAspectToken(byte[] data)
		{
			// Stores the caller's array itself, not a copy, so later changes to that array show
			// through AttachFile.
			this.payload = data;
		}

		public byte[] AttachFile { get { return payload; } }
	}

	/// <summary>
	/// MIDI message packet
	/// </summary>
	public class AssistantSerializerAspectToken
	{
		readonly MidiMessage midi;

		public AssistantSerializerAspectToken(byte[] data)
		{
			// Decoding of the whole array is left to MidiMessage.BuildFromRawBytes.
			this.midi = MidiMessage.BuildFromRawBytes( data );
		}

		public MidiMessage AttachFile { get { return midi; } }
	}

	/// <summary>
	/// RS422_CTL_SETTINGS packet
	/// </summary>
	public class FileProviderAspectToken : EventArgs
	{
		readonly int baudRate;
		readonly string settings;

		public FileProviderAspectToken(byte[] data)
		{
			// Little-endian baud rate, for example 0x80, 0x25 gives 0x2580 = 9600. The settings
			// are the six ASCII characters at data[2..7], so at least 8 bytes are needed.
			this.baudRate = data[0] | (data[1]<<8);
			this.settings = Encoding.ASCII.GetString(data, 2, 6);
		}

		public int ReduceSelection { get { return baudRate; } }
		public string PublishClient { get { return settings; } }
	}

	/// <summary>
	/// SET_BR_REP_TIMING packet
	/// </summary>
	public class OptionsQueueAspectToken : EventArgs
	{
		readonly byte action;

		public OptionsQueueAspectToken(byte[] data)
		{
			this.action = data[0];
		}

		public byte AttachFile { get { return action; } }

		#region Nested type: DockingPaneResolverAspectToken

		public class DockingPaneResolverAspectToken
		{
			public const byte queryID      = 0;
			public const byte activeFont      = 1;
			public const byte sessionCache      = 2;
			public const byte uriHandle = 3;
			public const byte pathCache  = 4;
		}

		#endregion
	}

	/// <summary>
	/// RS422_DEV_EN packet
	/// </summary>
	public class VectorTreeAspectToken : EventArgs
	{
		readonly Timecode frameTimecode;

		public VectorTreeAspectToken(byte[] data, CFrameRate rate)
		{
			// The packet carries no rate of its own, so the caller supplies the one used to decode
			// the timecode.
			this.frameTimecode = DeploymentScopeAspectToken.DeployCommand(rate, data );
		}

		public Timecode AttachFile { get { return frameTimecode; } }
	}

	/// <summary>
	/// RS422_DEV_RESP packet
	/// </summary>
	public class ServerStackAspectToken : EventArgs
	{
		readonly AssemblyManagerAspectToken sensedDevice;
		readonly byte[] payload;

		public ServerStackAspectToken(byte[] data)
		{
			// data[0] is taken as the packet length including the device byte, so the payload gets
			// data[0] - 1 bytes. Copying starts at data[2], just after the device byte.
			int length = data[0] - 1;
			// If data[0] is 0, length becomes -1 and the array allocation below throws.
			this.sensedDevice = new AssemblyManagerAspectToken( data[1] );
			this.payload = new byte[length];
			for (int i = 0; i < length; i++)
				this.payload[i] = data[i + 2];
		}

		public AssemblyManagerAspectToken ReduceSelection { get { return sensedDevice; } }

		public byte[] PublishClient { get { return payload; } }

		/// <summary>
		/// Bits are numbered 1 to 64 across the payload, least significant bit of each byte first.
		/// For example, bit 10 becomes index 9, which is bit 1 of payload[1]. Any number outside
		/// 1..64 returns sessionCache without reading the payload.
		/// </summary>
		public NodeLayoutAspectToken BatchBuildTemplate(int bit)
		{
			NodeLayoutAspectToken state;
			if (bit < 1 || bit > 64)
				state = NodeLayoutAspectToken.sessionCache;
			else
			{
				--bit;
				// Reads payload[bit / 8], so a payload shorter than that index throws even when
				// bit is within 1..64.
				if (((payload[bit / 8] >> bit % 8) & 1) == 0)
					state = NodeLayoutAspectToken.queryID;
				else
					state = NodeLayoutAspectToken.activeFont;
			}

			return state;
		}

		#region Nested type: NodeLayoutAspectToken

		/// <summary>
		/// Result of BatchBuildTemplate: queryID means the bit is clear, activeFont means it is
		/// set, and sessionCache means the bit number was out of range.
		/// </summary>
		public enum NodeLayoutAspectToken
		{
			queryID      = 0,
			activeFont   = 1,
			sessionCache = 2,
		}

		#endregion
	}
}
