/*
 * Shows the sync card core firmware version on the console displays. Unlike the main firmware, no
 * required version is known and no update is offered. Setting CheckComponent stores the version
 * and sends it through a display-only assigner function, always marked up to date.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;
using System.Globalization;

namespace SyncCard
{
    internal class SyncCardCoreFirmwareUpdater
    {
        #region Public methods

        #endregion

        #region Public properties

        /// <summary>
        /// Each set re-sends the display with 0 as the required version, so that column stays blank
        /// and the status is always "Up to date" with updating disabled; a current version of 0 is
        /// also shown blank.
        /// </summary>
        public ushort CheckComponent
        {
            get { return m_coreFirmwareVersion; }
            set 
            { 
                m_coreFirmwareVersion = value;
                m_coreFirmwareConverter.ShowVersion(m_coreFirmwareVersion, 0, "Up to date", false);
            }
        }
        #endregion

        #region Construction, Destruction & Initialisation

        public SyncCardCoreFirmwareUpdater()
        {
            m_coreFirmwareConverter = new CoreFirmwareVersionFunction();
        }
        #endregion

        #region Published methods

        #endregion

        #region Published data

        #endregion

        #region Private methods

        #endregion

        #region Private Data

        private ushort m_coreFirmwareVersion;
        private readonly CoreFirmwareVersionFunction m_coreFirmwareConverter;

        #region Nested classes

        /// <summary>
        /// Display-only function publishing one version row; it is marked InputInvalid, and Input
        /// ignores anything sent.
        /// </summary>
        private sealed class CoreFirmwareVersionFunction : AssignerFunction
        {
            #region Construction
            public CoreFirmwareVersionFunction() : base(
                "SyncCardCoreFirmwareVersionData",
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsVersionData,
                null,
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Orange,
                true)
            {
            }
            #endregion

            #region Public methods
            /// <summary>
            /// A version of 0 becomes empty text, and the row name follows
            /// Options.IsBroadcastFamily before the one-row list goes to SendToDisplays.
            /// </summary>
            public void ShowVersion(ushort currentVersion, ushort requiredVersion, string status, bool canUpdate)
            {
                var currentText = currentVersion == 0 ? string.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
                var requiredText = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(CultureInfo.InvariantCulture);
                string updatename = Options.Options.IsBroadcastFamily ? "TCM1 Core" : "Sync Card Core";
                var versions = new VersionListValueEventArgs(new[]
                {
                    new VersionData(updatename,
                        currentText,
                        requiredText,
                        status, canUpdate, "Update", 0, 0, 0, null)
                });
                SendToDisplays(versions);
            }
            #endregion

            #region Protected methods
            protected override void Input(ValueEventArgs e)
            {
            }
            #endregion
        }
        #endregion

        #endregion
    }
}
