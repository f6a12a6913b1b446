/*
 * Turns a packet into a timecode, read under the frame rate passed in by the caller.
 */
using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	public class DeviceEditorRegistryTree : EventArgs
	{
		readonly Timecode timecode;

		public DeviceEditorRegistryTree(byte[] packet, CFrameRate frameRate)
		{
			timecode = StubLoaderStubLoader.ConnectWindow(frameRate, packet);
		}

		public Timecode TestStream => timecode;
	}
}
