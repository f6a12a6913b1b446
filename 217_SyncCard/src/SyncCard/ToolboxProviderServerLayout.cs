using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	public class ToolboxProviderServerLayout : EventArgs
	{
		private readonly Timecode timecode;
		private readonly byte followMode;
		private readonly SelectionTableServerLayout remoteStatus;
		private readonly DriveCollectionServerLayout driveStatus;
		private readonly ConfigTreeServerLayout commandStreamStatus;
		private readonly CFrameRate frameRate;

		public ToolboxProviderServerLayout(byte[] data)
		{
			var pos = 0;
			// Byte 7 holds the command stream status, and the frame rate comes from it, so both
			// must be read before the timecode is decoded.
			commandStreamStatus = new ConfigTreeServerLayout(data[7]);
			frameRate = SelectionAttributeServerLayout.EnablePane(commandStreamStatus);
			// The timecode is decoded from the whole buffer with that frame rate.
			timecode = ConnectionServerLayout.EnablePane(frameRate, data);
			// pos starts at 0, so follow mode, remote status and drive status are read from bytes
			// 0, 1 and 2 of the same buffer.
			followMode = data[pos++];
			remoteStatus = new SelectionTableServerLayout(data[pos++]);
			driveStatus = new DriveCollectionServerLayout(data[pos]);
		}

		/// <summary>
		/// Gets the timecode.
		/// </summary>
		/// <value>The timecode.</value>
		public Timecode DisconnectAspect
		{
			get { return timecode; }
		}

		/// <summary>
		/// Gets the frame rate.
		/// </summary>
		/// <value>The frame rate.</value>
		public CFrameRate QuoteReference
		{
			get { return frameRate; }
		}

		/// <summary>
		/// Gets the follow mode.
		/// </summary>
		/// <value>The follow mode.</value>
		public byte UncheckMethod
		{
			get { return followMode; }
		}

		/// <summary>
		/// Gets the remote status.
		/// </summary>
		/// <value>The remote status.</value>
		public SelectionTableServerLayout GenerateDockingPane { get { return remoteStatus; } }
		/// <summary>
		/// Gets the remote status.
		/// </summary>
		/// <value>The remote status.</value>
		public DriveCollectionServerLayout DisableWindow { get { return driveStatus; } }
		/// <summary>
		/// Gets the status of the current command stream.
		/// </summary>
		/// <value>The command stream status.</value>
		public ConfigTreeServerLayout ExitActivator { get { return commandStreamStatus; } }
	}
}
