using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace AudioEngine
{
    /// <summary>
    /// Displays the update situation of one external 051 card slot.
    /// </summary>
    internal sealed class ConditionStack : AssignerFunction
    {
        /// <summary>
        /// Its ID matches the update trigger for the same port and slot, apart from the name.
        /// </summary>
        public ConditionStack(OptionsLoader cardBlacklightDevice)
            : base("External051CardVersionData",
                AssignerRegularity.BlacklightPortIndex,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPortIndex, cardBlacklightDevice.BlacklightPortIndex),
                (int)cardBlacklightDevice.CardIndex,
                DisplayAs.ExternalDspCardVersion,
                inputValue: null,
                readGetClasses: InputValidity.MustBeRecognised,
                saveValueClasses: OutputValidity.CanOnlyGo2Client,
                displayUnits: DisplayUnits.Unknown,
                ledColourType: LedColourType.None,
                isDfltRevertable: true)
        {
        }

        /// <summary>
        /// Sets (or resets) the display to the initial value.
        /// </summary>
        public void ToggleWindow()
        {
            RemoveStub(string.Empty, 0, 0, "Error: No current version", isUpdateAvailable: false);
        }

        /// <summary>
        /// Update the control.
        /// </summary>
        /// <param name="name">The card name.</param>
        /// <param name="currentVersion">Current card version; nothing is listed when this is 0.</param>
        /// <param name="requiredVersion">Required card version; shown empty when this is 0.</param>
        /// <param name="status">Status text.</param>
        /// <param name="isUpdateAvailable">True to indicate an update is available.</param>
        public void RemoveStub(string name, uint currentVersion, uint requiredVersion, string status, bool isUpdateAvailable)
        {
            // A required version of 0 is shown as an empty string rather than "0".
            string requiredVersionString = requiredVersion.ToString(CultureInfo.InvariantCulture);
            if (requiredVersion == 0)
            {
                requiredVersionString = string.Empty;
            }

            VersionListValueEventArgs versionListValueEventArgs;
            string currentVersionString = currentVersion.ToString(CultureInfo.InvariantCulture);
            // A current version of 0 sends an empty list, so the status text and name passed in
            // are not shown at all. This is why ToggleWindow clears the row.
            if (currentVersion > 0)
            {
                versionListValueEventArgs = new VersionListValueEventArgs(new[]
                                                                              {
                                                                                  new VersionData(
                                                                                      name
                                                                                      , currentVersionString
                                                                                      , requiredVersionString
                                                                                      , status
                                                                                      , isUpdateAvailable
                                                                                      , 0
                                                                                      , 0
                                                                                      , 0)
                                                                              });
            }
            else
            {
                versionListValueEventArgs = new VersionListValueEventArgs();
            }

            SendToDisplays(versionListValueEventArgs);
        }



        /// <summary>Input processing method, concrete subclasses should override either this method or, preferably, StoreValid.</summary>
        protected override void Input(ValueEventArgs e)
        { }

    }
}
