/*
 * Builds firmware version rows for three card types: 023, 041 and 053. Each Get method composes a
 * device name and the connector and card numbers. BuildVersionData then compares the card's
 * installed version with the required version from ReferenceOptions and picks the status text and
 * whether an update is offered.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using System.Globalization;
using System.Linq;

namespace AudioEngine {
	internal class Partition : IBuildsFirmwareVersionData
	{
		public Partition()
		{
		}

		public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
		{
			string deviceName = info.DeviceName + " 023 Card ";
			int componentCardNum = 1;
			int daisyChainConnector = info.Connector;
			// A local card is named by its connector and reports connector + 11; any other card is
			// named by cardNum + 1. For example, local connector 2 gives "... 023 Card 2",
			// connector 13 and card number 1, while remote cardNum 1 gives "... 023 Card 2" and
			// card number 2.
			if (info.IsLocal)
			{
				deviceName = string.Concat(deviceName, daisyChainConnector);
				daisyChainConnector = daisyChainConnector + 11;
			}
			else
			{
				deviceName = string.Concat(deviceName, cardNum + 1);
				componentCardNum = componentCardNum + cardNum;
			}
			VersionData versionData = this.BuildVersionData(deviceName, CommandAttribute.nextPropStore, info.CurrentVersion, info.IsLocal, daisyChainConnector, info.DaisyChainIndex, componentCardNum);
			return versionData;
		}

		private VersionData BuildVersionData(string deviceName, CommandAttribute component, int installedVersion, bool isLocal, int connector, int daisyChainIndex, int componentCardNum)
		{
			VersionData url;
			string latestVersion = string.Empty;
			string currentVersion = string.Empty;
			// This throws ArgumentOutOfRangeException when the catalogue has no entry for the
			// component, which is the case for every component outside the live family.
			int num = ReferenceOptions.DisconnectAspect(component);
			if (num == 0)
			{
				// A required version of 0 means the update file was missing or unreadable; both
				// version strings stay empty.
				url = new VersionData(deviceName, latestVersion, currentVersion, "Error: Missing update file", false, connector, daisyChainIndex, componentCardNum);
			}
			else
			{
				currentVersion = num.ToString(CultureInfo.InvariantCulture);
				if (installedVersion == 0)
				{
					url = new VersionData(deviceName, latestVersion, currentVersion, "Error: No current version", false, connector, daisyChainIndex, componentCardNum);
				}
				else
				{
					// Here latestVersion holds the installed version and currentVersion holds the
					// required one, passed in that argument order.
					latestVersion = installedVersion.ToString(CultureInfo.InvariantCulture);
					// Any mismatch, older or newer, offers the update with the flag set to true.
					if (installedVersion != num)
					{
						url = (!isLocal ? new VersionData(deviceName, latestVersion, currentVersion, "Press and hold button to start update (refer to install notes)", true, connector, daisyChainIndex, componentCardNum) : new VersionData(deviceName, latestVersion, currentVersion, "Press and hold button to start update (refer to install notes)", true, connector, daisyChainIndex, componentCardNum));
					}
					else
					{
						url = new VersionData(deviceName, latestVersion, currentVersion, "Up to date", false, connector, daisyChainIndex, componentCardNum);
					}
				}
			}
			return url;
		}

		public VersionData Get041VersionData(VersionedComponentInfo info)
		{
			string deviceName = info.DeviceName + " 041 Card";
			VersionData versionData = this.BuildVersionData(deviceName, CommandAttribute.syncObjectCache, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
			return versionData;
		}

		public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
		{
			string deviceName = string.Concat(info.DeviceName, " 053 Card ", cardNum + 1);
			// 053 cards start at component card number 3: cardNum 0 gives "Card 1" and number 3.
			int componentCardNum = 3 + cardNum;
			VersionData versionData = this.BuildVersionData(deviceName, CommandAttribute.activeManager, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, componentCardNum);
			return versionData;
		}
	}
}
