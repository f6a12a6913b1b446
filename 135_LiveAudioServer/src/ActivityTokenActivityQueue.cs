using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace LiveAudioServer
{
    /// <summary>
    /// Converts a Live recorder <see cref="LiveRecorderSettings"/> to its replacement <see cref="GenericMadiDeviceSettings"/>.
    /// </summary>
    public class ActivityTokenActivityQueue : IConvertsDeviceSettings
    {
        /// <summary>
        /// Action to apply the recorder settings for use until it is later converted to generic mode settings.
        /// </summary>
        private readonly Action<int, bool, AssignerRegularity, int, int> legacySettingsApplier;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="legacySettingsApplier">An action that will be called to apply the recorder device settings until later converted to generic mode settings.</param>
        public ActivityTokenActivityQueue( Action<int, bool, AssignerRegularity, int, int> legacySettingsApplier )
        {
            // The action is stored once and used for every ApplyDeviceSettings call.
            PriroraAssert.Assert( legacySettingsApplier != null, "legacySettingsApplier Action cannot be null." );
            this.legacySettingsApplier = legacySettingsApplier;
        }

        /// <summary>
        /// Severity trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "LiveRecorderToGenericMadiSettingsConverter", SourceLevels.Information );

        /// <summary>
        /// Both the SourceClassification property and the assert messages identify this converter
        /// as the Live Recorder source.
        /// </summary>
        private static Classification sourceClassification = new Classification( "Live Recorder", false );

        /// <summary>
        /// The <see cref="Classification"/> of this converter.
        /// </summary>
        Classification IConvertsDeviceSettings.SourceClassification
        {
            get { return sourceClassification; }
        }

        /// <summary>
        /// Converts a Live recorder <see cref="LiveRecorderSettings"/> to its replacement: <see cref="GenericMadiDeviceSettings"/>.
        /// </summary>
        /// <param name="sourceDeviceSettings">Device settings to convert.</param>
        /// <returns>Converted device settings.</returns>
        public DeviceSettings ConvertDeviceSettings( DeviceSettings sourceDeviceSettings )
        {
            // Only LiveRecorderSettings are converted; any other type fails the assert and is
            // returned unchanged.
            if( sourceDeviceSettings is LiveRecorderSettings)
            {
                // We simply change the DeviceClassification, other properties should be compatible.
                return new GenericMadiDeviceSettings()
                {
                    Classification = new Classification( "Generic MADI", false ),
                };
            }

            PriroraAssert.Fail( string.Format( "{0} sourceDeviceSettings type should be {1}.", "LiveRecorderToGenericMadiSettingsConverter", typeof(LiveRecorderSettings) ) );
            return sourceDeviceSettings;
        }

        /// <summary>
        /// Applies the device settings to the Blacklight recorder.  This should be called after ConvertDeviceSettings to convert settings, so LiveRecorderSettings
        /// does not actually get applied except in applyDeviceSettingsFunction, which is also called.
        /// </summary>
        /// <param name="sourceDeviceSettings">Device settings to apply.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="index">The index.</param>
        public void ApplyDeviceSettings(DeviceSettings sourceDeviceSettings, AssignerRegularity regularity, int regular, int index )
        {
            var recorderSettings = sourceDeviceSettings as LiveRecorderSettings;
            if(recorderSettings != null)
            {
                // The legacy applier runs only when both the recorder number and the rehearse flag
                // are present; if either is missing, an error is traced and nothing is applied.
                if(recorderSettings.RecorderNumber.HasValue && recorderSettings.RehearseModeEngaged.HasValue)
                {
                    legacySettingsApplier.Invoke(recorderSettings.RecorderNumber.Value, recorderSettings.RehearseModeEngaged.Value, regularity, regular, index);
                }
                else
                {
                    traceSource.TraceEvent( TraceEventType.Error, 0, "Live Recorder device settings detected, but without all values present." );
                }
                // Returning here keeps recorder settings away from the type assertion below.
                return;
            }

            PriroraAssert.Fail( string.Format( "{0} sourceDeviceSettings type should be {1}.", "LiveRecorderToGenericMadiSettingsConverter", typeof( LiveRecorderSettings ) ) );
        }
    }
}
