/*
 * Handles Live Recorder device settings. ConvertDeviceSettings swaps them for a new Generic MADI
 * settings object. ApplyDeviceSettings passes the recorder number and rehearse-mode flag, together
 * with the assigner arguments, to the delegate given at construction. Any other settings type hits
 * an assertion failure in both methods.
 */
namespace LiveAudioServer
{
    using System;
    using System.Diagnostics;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public class DriveListDriveConverter : IConvertsDeviceSettings
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "LiveRecorderToGenericMadiSettingsConverter", 
            SourceLevels.Information);

        private readonly Action<int, bool, AssignerRegularity, int, int> legacySettingsApplier;

        /// <summary>
        /// Shared by all instances and reported as the classification this converter takes as
        /// input.
        /// </summary>
        private static Classification liveRecorderClassification = new Classification(
            "Live Recorder",
            false);

        Classification IConvertsDeviceSettings.SourceClassification
        {
            get { return liveRecorderClassification; }
        }

        /// <summary>
        /// The delegate receives the recorder number, rehearse flag, regularity, regular and index
        /// in that order, which matches the static AddCommand signature in this program.
        /// </summary>
        public DriveListDriveConverter(Action<int, bool, AssignerRegularity, int, int> legacySettingsApplier)
        {
            PriroraAssert.Assert(legacySettingsApplier != null, "legacySettingsApplier Action cannot be null.");
            this.legacySettingsApplier = legacySettingsApplier;
        }

        public DeviceSettings ConvertDeviceSettings(DeviceSettings sourceDeviceSettings)
        {
            var liveRecorderSettings = sourceDeviceSettings as LiveRecorderSettings;

            // Only the type is checked: no recorder values are copied, so the result carries
            // nothing but the "Generic MADI" classification.
            if (liveRecorderSettings != null)
            {
                var deviceSettings =
                    new GenericMadiDeviceSettings
                        {
                            Classification = new Classification("Generic MADI", false)
                        };

                return deviceSettings;
            }

            // A null or non-Live Recorder input reaches here, and after the assertion the same
            // object is returned unchanged.
            PriroraAssert.Fail(
                string.Format(
                    "{0} sourceDeviceSettings type should be {1}.",
                    "LiveRecorderToGenericMadiSettingsConverter",
                    typeof(LiveRecorderSettings)));

            return sourceDeviceSettings;
        }

        public void ApplyDeviceSettings(DeviceSettings sourceDeviceSettings, AssignerRegularity regularity, int regular, int index)
        {
            var liveRecorderSettings = sourceDeviceSettings as LiveRecorderSettings;

            if (liveRecorderSettings != null)
            {
                // Both nullable values must be present. If either is missing, the error is traced
                // and the delegate is not called.
                if (liveRecorderSettings.RecorderNumber.HasValue)
                {
                    if (liveRecorderSettings.RehearseModeEngaged.HasValue)
                    {
                        this.legacySettingsApplier(
                            liveRecorderSettings.RecorderNumber.Value, 
                            liveRecorderSettings.RehearseModeEngaged.Value, 
                            regularity, 
                            regular, 
                            index);
                        // Returning here skips the error trace below.
                        return;
                    }
                }

                Log.TraceEvent(
                    TraceEventType.Error, 
                    0, 
                    "Live Recorder device settings detected, but without all values present.");
                return;
            }

            // A wrong settings type only raises the assertion; the delegate is never called.
            PriroraAssert.Fail(
                string.Format(
                    "{0} sourceDeviceSettings type should be {1}.",
                    "LiveRecorderToGenericMadiSettingsConverter",
                    typeof(LiveRecorderSettings)));
        }
    }
}
