using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using System.Globalization;

namespace SyncCard
{
	/// <summary>
	///     Exposes core version via a feature suitable for an Axs controller extender.
	/// </summary>
	internal class ActivityLayoutConditionInfo
	{
		/// <summary>
		/// Created once in the constructor, so every version update goes out through the same
		/// function instance.
		/// </summary>
		private readonly CoreVersionFunction coreVersionFunction; 
		private ushort coreVersion;  


		/// <summary>
		/// Construct with default values.
		/// </summary>
		public ActivityLayoutConditionInfo()
		{
			coreVersionFunction = new CoreVersionFunction();
		}

		/// <summary>
		/// Used to set the core version data.
		/// </summary>
		/// <value>The core version.</value>
		public ushort ReplaceControl
		{
			get { return coreVersion; }
			set
			{
				coreVersion = value;
				// Every set pushes to displays, even when the value is unchanged. Minor is always
				// passed as 0, so displays show only the major part and the fixed release text.
				coreVersionFunction.SendVersion(coreVersion, 0, "Up to date", false);
			}
		}

		#region Axon Function definition

		/// <summary>
		/// Exposes core version via a feature suitable for an Axs controller extender.
		/// </summary>
		private sealed class CoreVersionFunction : AssignerFunction
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="CoreVersionFunction"/> class.
			/// </summary>
			public CoreVersionFunction()
				: base("SyncCardCoreFirmwareVersionData", AssignerRegularity.ConditionalOnRequest, 0, 0, DisplayAs.Version, null, InputValidity.None, OutputValidity.Fixed, DisplayUnits.Time, LedColourType.Green, true)
			{
			}

			/// <summary>
			/// Sends the version list value event args to any connected displays.
			/// </summary>
			/// <param name="major">Major.</param>
			/// <param name="minor">The minor version.</param>
			/// <param name="release">The release.</param>
			/// <param name="beta">If set to <c>true</c> beta.</param>
			public void SendVersion(ushort major, ushort minor, string release, bool beta)
			{
				// Zero becomes an empty field rather than "0". For example, major 3 gives "3" and
				// major 0 gives "", so a zero version shows as blank.
				string majorStr = (major == 0) ? string.Empty : major.ToString(CultureInfo.InvariantCulture);
				string minorStr = (minor == 0) ? string.Empty : minor.ToString(CultureInfo.InvariantCulture);
				// Always a single-entry list, holding only the core firmware version.
				VersionListValueEventArgs vle = new VersionListValueEventArgs(new VersionData[1]{ new VersionData("Sync Card Core", majorStr, minorStr, release, beta, 0, 0, 0) });
				SendToDisplays(vle);	
			}

			/// <summary>
			/// Input the value into the function from another function
			/// </summary>
			/// <param name="e">Value event argument</param>
			protected override void Input(ValueEventArgs e)
			{
				// This function doesn't accept input.
			}
		}

		#endregion
	}
}
