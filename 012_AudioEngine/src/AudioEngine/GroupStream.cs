/*
 * Pairs a QueueFactory and a DockingPaneInfo built from the same two strings and forwards each
 * call to both, QueueFactory first. ShowNetwork passes the sound-card variant to DisconnectDisk on
 * each, and AttachWindow calls SelectFunction on each.
 */
using PRIRORA.RalneRen.Platform;

namespace AudioEngine
{
	internal class GroupStream
	{
		private readonly QueueFactory systemId;
		private readonly DockingPaneInfo captionId;

		public GroupStream(string systemId, string captionId)
		{
			this.systemId = new QueueFactory(systemId, captionId);
			this.captionId = new DockingPaneInfo(systemId, captionId);
		}

		private QueueFactory VersionListFunc
		{
			get { return systemId; }
		}

		private DockingPaneInfo UpdateFunc
		{
			get { return captionId; }
		}

		public void ShowNetwork(ConsoleHardwareConfiguration.DspSoundCardHardwareVariant value)
		{
			VersionListFunc.DisconnectDisk(value);
			UpdateFunc.DisconnectDisk(value);
		}

		public void AttachWindow()
		{
			VersionListFunc.SelectFunction();
			UpdateFunc.SelectFunction();
		}
	}
}
