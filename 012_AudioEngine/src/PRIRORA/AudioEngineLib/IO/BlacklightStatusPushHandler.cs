/*
 * Base for handlers that decode Blacklight status messages from the DSP connections and classify
 * each card from its lower and upper firmware versions and location. They then raise
 * BlacklightStatusChanged with the result. Subclasses register SearchDevice for their message and
 * call DetermineAndAnnounceBlacklightStatus once per card.
 */
using System;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib.IO
{
	/// <summary>
	/// Implementation of the status push for a particular Blacklight port index
	/// </summary>
	public abstract class BlacklightStatusPushHandler : IAnnouncesBlacklightHardwareStatusChanges
	{
		/// <summary>
		/// A lower version at or above this, with no upper version, selects DanteExternal or
		/// DanteInternal instead of Single.
		/// </summary>
		public const int MinimumDanteVer = 0x8000;   // 32768;

		public static readonly int NumOfBlacklightCards =
			AssignerRegularityHelper.NumRegulars(AssignerRegularity.SingleRegularSixteenWepped);

		private static readonly TraceSource Log = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler");

		protected readonly DspConnections DspConnections;

		internal BlacklightStatusPushHandler(DspConnections connections)
		{
			DspConnections = connections;
		}

		/// <param name="lowerVersion">The firmware version of the lower card; 0 if no card responded.</param>
		/// <param name="upperVersion">The firmware version of the upper card; non-zero only for a double card.</param>
		/// <param name="location">The location of the card - only valid for External and Internal</param>
		private static BlacklightDeviceType? GetDeviceType(uint lowerVersion, uint upperVersion, BlacklightDeviceLocation location)
		{
			if (lowerVersion == 0) return BlacklightDeviceType.None;
			if (upperVersion != 0) return BlacklightDeviceType.DoubleCard;
			if (lowerVersion < MinimumDanteVer) return BlacklightDeviceType.Single;
			switch (location)
			{
				case BlacklightDeviceLocation.External:
					return BlacklightDeviceType.DanteExternal;
				case BlacklightDeviceLocation.Internal:
					return BlacklightDeviceType.DanteInternal;
			}
			return null;
		}

		protected void DetermineAndAnnounceBlacklightStatus(int blacklightCardIndex, uint lowerVer, uint upperVer,
															RedundancyRank dspCoreRedundancyRank,
															BlacklightDeviceLocation location = BlacklightDeviceLocation.External)
		{
			Log.TraceInformation(
				"Received Detected Device status message for card index: {0} | lower: {1} | upper: {2} | DspCoreRedundancyRank: {3} | Location: {4}",
				blacklightCardIndex, lowerVer, upperVer, dspCoreRedundancyRank, location);
			BlacklightDeviceType? deviceType = GetDeviceType(lowerVer, upperVer, location);
			// A null type only arises from an unknown location, and the exception stops the
			// caller, so no event is raised for this card.
			if (!deviceType.HasValue)
				throw new Exception(String.Format(
					"BlacklightStatusPushHandler received unknown device location '{0}' on index {1}", location, blacklightCardIndex));
			OnBlacklightStatusChanged(blacklightCardIndex, lowerVer, upperVer, deviceType.Value, dspCoreRedundancyRank);
		}

		// IAnnouncesBlacklightHardwareStatusChanges interface implementation

		public event EventHandler<BlacklightStatusEventArgs> BlacklightStatusChanged;

		/// <param name="blacklightCardIndex">0 - 15</param>
		protected virtual void OnBlacklightStatusChanged(int blacklightCardIndex, uint lowerVersion, uint upperVersion,
														 BlacklightDeviceType deviceType, RedundancyRank dspCoreRedundancyRank)
		{
			// Copying the delegate first keeps a handler removed on another thread from being
			// invoked as null between the check and the call.
			var handler = BlacklightStatusChanged;
			if (handler != null) handler(this, new BlacklightStatusEventArgs
			{
				DspCoreRedundancyRank = dspCoreRedundancyRank,
				BlacklightCardIndex = blacklightCardIndex,
				LowerVersion = lowerVersion,
				UpperVersion = upperVersion,
				DeviceType = deviceType
			});
		}

		internal abstract void SearchDevice(FileService message);
	}
}
