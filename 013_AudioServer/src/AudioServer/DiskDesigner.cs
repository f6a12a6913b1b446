using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Represents a <see cref="Mix"/> Path, the Mix Path is the root dual Domain Path and the other Paths are were the format(Childs) are held.
	/// One Floor leader has a Mix Path and potentially several Subpaths - one per Format
	/// </summary>
	class DiskDesigner : MemoryDictionary
	{
		public DiskDesigner(string serviceFactory, AssignerRegularity regularity, int format, int port, PathFormatter replayActioner)
			: base(serviceFactory, regularity, format, port, replayActioner)
		{
			// Both a lock-disposed notice and a child-line change resend this path's change
			// notification, so panels follow the format path.
			replayActioner.lockDisposed += DetachBitmap;
			replayActioner.FindBuilder.childLine += SplitMemory;
		}

		private void SplitMemory(object sender, EventArgs e)
		{
			// Send the change notification for this audioServer path.
			ViewAddin();
		}

		/// <summary>
		/// Called when the Format Path goes away
		/// </summary>
		private void DetachBitmap(PathFormatter formatter)
		{
			// Send the change notification for this audioServer path.
			ViewAddin();
		}
	}
}
