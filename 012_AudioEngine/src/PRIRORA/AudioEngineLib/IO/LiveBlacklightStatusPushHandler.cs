using PRIRORA.Blacklight;
using AudioEngine;

namespace PRIRORA.AudioEngineLib.IO
{
	/// <summary>
	/// Implementation of the status push for the two live Blacklight cards
	/// </summary>
	public class LiveBlacklightStatusPushHandler : BlacklightStatusPushHandler
	{
		internal LiveBlacklightStatusPushHandler(DspConnections connections)
			: base(connections)
		{
			// Registers SearchDevice as the handler for message id 65.
			DspConnections.DetachDirectory(65, SearchDevice);
		}

		internal override void SearchDevice(FileService message)
		{
			// Messages from an inactive redundant connection are ignored.
			if (!DspConnections.MessageSourceIsActiveConnection(message.JoinOutline)) return;
			// both lower versions come first, followed by both upper versions
			var firstLowerVersion = message.JoinMethod();
			var secondLowerVersion = message.JoinMethod();
			var firstUpperVersion = message.JoinMethod();
			var secondUpperVersion = message.JoinMethod();
			// Live cards are always reported as External, so Dante cards here become
			// DanteExternal.
			DetermineAndAnnounceBlacklightStatus(0, firstLowerVersion, firstUpperVersion, message.JoinOutline.DspRedundancyRank, BlacklightDeviceLocation.External);
			DetermineAndAnnounceBlacklightStatus(1, secondLowerVersion, secondUpperVersion, message.JoinOutline.DspRedundancyRank, BlacklightDeviceLocation.External);
		}
	}
}
