using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.GenericControl.Functions
{
    /// <summary>
    /// Represents the <see cref="IHasSampleRate.SampleRate"/> aspect of a
    /// <see cref="IHasSampleRate"/> object
    /// </summary>
    public sealed class SampleRateAssignerFunction : OutputOnlyAssignerFunction
    {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleRateAssignerFunction"/> class.
        /// </summary>
        /// <param name="name">
        /// Name of this function
        /// </param>
        /// <param name="regularity">
        /// Regularity of this function
        /// </param>
        /// <param name="regular">
        /// Regular of this function
        /// </param>
        /// <param name="index">
        /// Index of this function.
        /// </param>
        /// <param name="sampleRateComponent">
        /// object that represents a sample rate aspect.
        /// </param>
        public SampleRateAssignerFunction(string name,
                                          AssignerRegularity regularity,
                                          int regular,
                                          int index,
                                          IHasSampleRate sampleRateComponent)
            : this(new FunctionId(name, regularity, regular, index), sampleRateComponent)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleRateAssignerFunction"/> class.
        /// </summary>
        /// <param name="functionId">
        /// the function id.
        /// </param>
        /// <param name="sampleRateComponent">
        /// object that represents a sample rate aspect.
        /// </param>
        public SampleRateAssignerFunction(FunctionId functionId, IHasSampleRate sampleRateComponent)
            : base(functionId,
                   DisplayAs.DisplayAsEnum,
                   EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(sampleRateComponent.SampleRate))
        {
            m_sampleRateComponent = sampleRateComponent;
            sampleRateComponent.SampleRateChanged += HandleSampleRateChanged;
            // Also watches the console rate so a mismatch warning is raised when either side
            // changes.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += CurrentSampleRateChanged;
            // Check once at construction so an existing mismatch is reported without waiting for a
            // change.
            PotentialMismatch();
        }

        #endregion

        #region Operations
        /// <summary>
        /// Determine whether the sample rate of this driver differs from the console settings; if so, report it in the status bar.
        /// </summary>
        private void PotentialMismatch()
        {
            // Hardware objects are only checked when fitted and running on a console, real or
            // pretended; other components are always checked.
            if (m_sampleRateComponent is HardwareObject)
            {
                var hw_object = (HardwareObject)m_sampleRateComponent;
                if (!hw_object.IsFitted || (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole))
                {
                    return;
                }
            }

            var driver_sample_rate = m_sampleRateComponent.SampleRate;
            // An unknown driver rate cannot be compared, so no warning is raised.
            if (driver_sample_rate == SampleRate.NoSampleRate)
            {
                return;
            }

            var system_sample_rate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
            if (driver_sample_rate == system_sample_rate)
            {
                return;
            }

            // Sends a warning on every call that finds a mismatch, so repeated changes can repeat
            // the warning.
            StatusBarLib.StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    $"{m_sampleRateComponent.UserFriendlyName} sample rate ({DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(driver_sample_rate)}) does not match the console ({DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(system_sample_rate)})"));
        }

        /// <summary>
        /// Processes sample rate changes from a <see cref="IHasSampleRate"/> object
        /// </summary>
        private void HandleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The display is updated before the mismatch check, so it shows the new rate even when
            // the warning is skipped.
            SendToDisplays(EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(e.SampleRate));
            PotentialMismatch();
        }

        /// <summary>
        /// Update the status bar if the sample rate setting has changed.
        /// </summary>
        private void CurrentSampleRateChanged(object sender, System.EventArgs e)
        {
            PotentialMismatch();
        }

        #endregion Operations

        #region Non-Public Members

        /// <summary>
        /// Internal property that represents the interface to the sample rate aspect of the
        /// object this function is intended to represent.
        /// </summary>
        private readonly IHasSampleRate m_sampleRateComponent;
        #endregion
    }
}
