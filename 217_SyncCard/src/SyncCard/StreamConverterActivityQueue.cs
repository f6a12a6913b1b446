/*
 * Shows the sync card's core firmware version on displays: each assignment to BuildAssistant
 * stores the value and sends it through a version function as one list entry. The core is never
 * given a required version, so within this class it is always reported as "Up to date" with
 * updating disabled.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
	//-----------------------------------------------------------------------------
	internal class StreamConverterActivityQueue
	{
		private ushort coreVersion;
		private readonly CoreVersionFunction coreVersionFunction;

		//-----------------------------------------------------------------------------
		public StreamConverterActivityQueue()
		{
			coreVersionFunction = new CoreVersionFunction();
		}

		//-----------------------------------------------------------------------------
		public ushort BuildAssistant
		{
			get => coreVersion;
			set
			{
				coreVersion = value;
				// A required version of 0 is shown blank by SendVersion, so no target version
				// appears for the core.
				coreVersionFunction.SendVersion(coreVersion, 0, "Up to date", false);
			}
		}

		//-----------------------------------------------------------------------------
		private sealed class CoreVersionFunction : AssignerFunction
		{
			//-----------------------------------------------------------------------------
			public CoreVersionFunction()
				: base("SyncCardCoreFirmwareVersionData"
					, AssignerRegularity.Version | AssignerRegularity.Command
					, 0
					, 0
					, DisplayAs.CoreVersionSyncCard
					, null
					, InputValidity.NotTooLong
					, OutputValidity.Sometimes
					, DisplayUnits.UnitsNone
					, LedColourType.None
					, true
				)
			{
			}

			//-----------------------------------------------------------------------------
			public void SendVersion(ushort current, ushort required, string status, bool allowUpdate)
			{
				// Zero is shown blank; for example, 0 gives "" and 15 gives "15".
				string currentVersion = current == 0 ? string.Empty : current.ToString(CultureInfo.InvariantCulture);
				string requiredVersion = required == 0 ? string.Empty : required.ToString(CultureInfo.InvariantCulture);
				// The label depends on the product family option.
				string deviceName = Options.Options.IsBroadcastFamily ? "TCM1 Core" : "Sync Card Core";

				VersionListValueEventArgs vs = new VersionListValueEventArgs(new VersionData[] { new VersionData(deviceName, currentVersion, requiredVersion, status, allowUpdate, "Update", 0, 0, 0, null) });
				SendToDisplays(vs);
			}

			//-----------------------------------------------------------------------------
			protected override void Input(ValueEventArgs e)
			{
			}
		}
	}
}
