/*
 * Backs up stack-dump requests with the system start sequencer: a dump is needed only when the
 * process was started through it.
 */
using PRIRORA.RalneRen.Platform.Backup;
using PRIRORA.SystemStartSequencerClientLib;

namespace PRIRORA.AudioServer
{
	public class DataTransferStackDumper : IPerformsStackDumps
	{
		public bool StackDumpIsRequired()
		{
		    return SystemStartSequencerClient.IsStartedUsingSss;
		}

		public void PerformStackDump()
		{
			SystemStartSequencerClient.Instance.RequestCompleteStackDump();
		}
	}
}
