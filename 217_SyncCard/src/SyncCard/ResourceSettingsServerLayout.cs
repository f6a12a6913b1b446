/*
 * Event arguments holding a Timecode decoded from raw bytes at the given frame rate; decoding
 * happens once, in the constructor.
 */
using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	public class ResourceSettingsServerLayout : EventArgs
	{
		private readonly Timecode timecode;

		public ResourceSettingsServerLayout(byte[] data, CFrameRate frameRate)
		{
			timecode = ConnectionServerLayout.EnablePane(frameRate, data);
		}

		public Timecode LoadPage
		{
			get { return timecode; }
		}
	}
}
