using PRIRORA.Blacklight;
using AudioEngine;

namespace PRIRORA.AudioEngineLib.IO
{
	/// <summary>
	/// Implementation of the status push for a broadcast Blacklight port index
	/// </summary>
	public class BroadcastBlacklightStatusPushHandler : BlacklightStatusPushHandler
	{
		internal BroadcastBlacklightStatusPushHandler(DspConnections connections)
			: base(connections)
		{
			// Registers SearchDevice as the handler for message id 68.
			DspConnections.DetachDirectory(68, SearchDevice);
		}

		/// <summary>
		/// Every card is read, with no active-connection check, unlike the live handler.
		/// </summary>
		internal override void SearchDevice(FileService message)
		{
			// as there are only 16 cards, parse out the version numbers for each and process.
			// (Optimisation - could track any changes per card, but then the Blacklight status
			// message needs to track card index itself, and it could be sent as sparse data)
			for (int cardIndex = 0; cardIndex < NumOfBlacklightCards; cardIndex++)
			{
				// Each card entry is read in order: lower version, upper version, then location,
				// so the reads must stay in this sequence.
				var lowerVersion = message.JoinMethod();
				var upperVersion = message.JoinMethod();
				var location = message.FreeProject();
				DetermineAndAnnounceBlacklightStatus(cardIndex, lowerVersion, upperVersion, message.JoinOutline.DspRedundancyRank, (BlacklightDeviceLocation)location);
			}
		}
	}
}
