/*
 * Publishes the version row for one card as a text assigner function. It ignores input, so only
 * ActionList drives what it shows.
 */
using System;
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace AudioEngine
{
	/// <summary>
	/// This class is the version assigner function for a single D151 card.
	/// Its interface is the version data.
	/// </summary>
	internal sealed class DatabaseAttribute : PRIRORA.AssignerLib.AssignerFunction
	{
		public DatabaseAttribute(ActionList card)
			: base("External151CardVersionData", AssignerRegularity.External151CardFirmwareUpdate, AssignerRegularityHelper.ToRegular(AssignerRegularity.External151CardFirmwareUpdate, card.BlacklightPortIndex), 0,
				DisplayAs.Text, null, InputValidity.RequiredModelId, OutputValidity.RequiredModelId, DisplayUnits.Unknown, LedColourType.NotSupported)
		{
		}

		/// <summary>
		/// Passing a current version of 0 makes RegisterBitmapAndClonePane send an empty list.
		/// </summary>
		internal void CloseSelectionAndClonePane()
		{
			RegisterBitmapAndClonePane(String.Empty, 0, 0, "Error: No current version", false);

		}

		public void RegisterBitmapAndClonePane(string cardName, uint currentVersion, uint requiredVersionNumber, string status, bool updateRequired)
		{
			string requiredVersion = requiredVersionNumber.ToString(CultureInfo.InvariantCulture);
			// A required version of 0 appears as blank text rather than "0".
			if(requiredVersionNumber == 0) requiredVersion = "";

			string cardVersion = currentVersion.ToString(CultureInfo.InvariantCulture);

			VersionListValueEventArgs data;

			// With version 0, the name, status and update flag are dropped. A card reporting
			// version 0 therefore looks the same as a reset.
			if (currentVersion > 0)
			{
				var arg = new VersionData(cardName, cardVersion, requiredVersion, status, updateRequired);

				data = new VersionListValueEventArgs(arg);
			}
			else
			{
				data = new VersionListValueEventArgs();
			}

			// Send to displays
			this.SendToDisplays(data);
		}

		protected override void Input(ValueEventArgs e)
		{
			
		}
	}
}
