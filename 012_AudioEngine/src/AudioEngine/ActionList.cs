/*
 * Keeps the firmware version state of one card and publishes it to displays through its own
 * DatabaseAttribute. Device status enters through QuoteOptions, which for the recognised card
 * types derives the running version and the displayed port number and passes them to
 * IncreaseAction. IncreaseAction compares the version with ComponentContext.RequiredVersion to
 * choose a status text. Any other known type publishes the empty report instead. The constructor
 * also creates the firmware export function for the same card index.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace AudioEngine
{
	/// <summary>
	/// This class is the controller for the firmware version of a single D151 card.
	/// Its interface is the device status (which carries the blacklight card index)
	/// and the required version.
	/// </summary>
	class ActionList
	{
		private readonly DatabaseAttribute versionFunction;
		private uint currentVersion;
		private readonly int blacklightPortIndex;

		/// <summary>
		/// cardIndex is zero-based and is the index ComponentContext uses for this card. Both
		/// assigner functions map it to their regular with ToRegular.
		/// </summary>
		public ActionList(int cardIndex)
		{
			// Blacklight card index
			blacklightPortIndex = cardIndex;

			// The version assigner function
			versionFunction = new DatabaseAttribute(this);

			// The update function
			new AspectSet(this);

			// Displays start with the empty report until a status arrives. This only sends to
			// displays and leaves CurrentVersion unchanged.
			ResetCurrentVersion();
		}

		private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("External151Card");

		public uint CurrentVersion
		{
			get { return currentVersion; }
			private set { currentVersion = value; }
		}

		public int BlacklightPortIndex
		{
			get { return blacklightPortIndex; }
		}

		public void IncreaseAction(string cardName, uint cardVersion, uint requiredVersion)
		{
			CurrentVersion = cardVersion;

			// The zero check comes first, so a missing required version wins even when the card
			// also reports 0. Only the last branch flags an update.
			if(requiredVersion == 0) // No firmware to update
			{
				versionFunction.RegisterBitmapAndClonePane(cardName, CurrentVersion, requiredVersion, "Error: Missing update file", false);
			}
			else if(CurrentVersion == requiredVersion) // Already up to date
			{
				versionFunction.RegisterBitmapAndClonePane(cardName, CurrentVersion, requiredVersion, "Up to date", false);
			}
			else
			{
				versionFunction.RegisterBitmapAndClonePane(cardName, CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
			}
		}

		internal void ResetCurrentVersion()
		{
			versionFunction.CloseSelectionAndClonePane();
		}

		public void QuoteOptions(DeviceDictionary deviceStatus)
		{
			// A null device type falls through and changes nothing, so the last published report
			// stays.
			BlacklightDeviceType? blacklightDeviceType = deviceStatus.InsertTeltanex;
			if(blacklightDeviceType.HasValue)
			{
				switch(blacklightDeviceType.GetValueOrDefault())
				{
					case BlacklightDeviceType.Clean:
					{
						ResetCurrentVersion();

						break;
					}
					case BlacklightDeviceType.Single:
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
						ResetCurrentVersion();

						break;
					}
					case BlacklightDeviceType.Twin:
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
						ResetCurrentVersion();

						break;
					}
					case BlacklightDeviceType.BroadcastD451CardWithBasicThings:
					case BlacklightDeviceType.BroadcastD451CardWithTimingReference:
					case BlacklightDeviceType.LiveD451CardWithBasicThings:
					case BlacklightDeviceType.LiveD451CardWithRensavia67:
					case BlacklightDeviceType.BLII_Bridge:
					{
						// Card Index starts at 0, but Port Index starts at 1
						uint version = deviceStatus.LowerVer - 0x8000u;
						// Both derived values feed the row name and version. For example, a card
						// at index 0 is labelled port 1.
						int port = this.BlacklightPortIndex + 1;

						// A BLII_Bridge at index 2 is named "BLII Bridge 151 Card 3", and every
						// other listed type gets the ZenleLin prefix.
						string cardType = blacklightDeviceType == BlacklightDeviceType.BLII_Bridge ? "BLII Bridge 151 Card " : "ZenleLin 151 Card ";

						this.IncreaseAction(cardType + port, version, ComponentContext.RequiredVersion);
						break;
					}
				}
			}
		}
	}
}
