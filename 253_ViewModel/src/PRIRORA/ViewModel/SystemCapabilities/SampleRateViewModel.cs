/*
 * Makes the current sample rate available as a single shared view model for binding through
 * Current. Construction hooks the system settings viewer's CurrentSampleRate ValueChanged. Each
 * change triggers a PropertyChanged for Current via the base UpdateUI, then raises CurrentChanged.
 * Current asks the viewer for its value on every read. In design mode the viewer is absent, so no
 * hook is made and Current reports SampleRate.NoSampleRate.
 */
using PRIRORA.UtilsLib;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.ViewModel.SystemCapabilities
{
    /// <summary>
    /// This class exposes the current value of the sample rate from the environment and generates PropertyChanged events when it changes.
    /// </summary>
    public sealed class SampleRateViewModel : UIFramework.ViewModel
    {
        #region Constructors

        private SampleRateViewModel()
        {
            EnumSettingViewer<SampleRate> sampleRateSetting = SettingViewer;
            if(sampleRateSetting != null)
            {
                sampleRateSetting.ValueChanged += RespondToCapabilitiesSettingChanged;
            }
        }
        #endregion
        

        #region fields
        /// <summary>
        /// Created by the static initializer before Instance is first read, so the constructor and
        /// its subscription run once for the whole process.
        /// </summary>
        private static readonly SampleRateViewModel s_instance = new SampleRateViewModel();
        #endregion

        #region Properties

        #region static

        public static SampleRateViewModel Instance
        {
            get
            {
                return s_instance;
            }
        }

        private static EnumSettingViewer<SampleRate> SettingViewer
        {
            get
            {
                // Both the subscription and the value read depend on this null, so designer
                // sessions never touch the live settings viewer.
                if(ProcessUtil.IsInDesignMode)
                {
                    return null;
                }

                // Resolved through the system settings viewer on each call instead of being stored
                // in a field.
                return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate;
            }
        }
        #endregion

        /// <summary>
        /// Gets the current Sample Rate.
        /// </summary>
        public SampleRate Current
        {
            get
            {
                EnumSettingViewer<SampleRate> sampleRateSetting = SettingViewer;
                if(sampleRateSetting == null)
                {
                    // With no viewer, as in the designer, the rate reads as SampleRate.NoSampleRate.
                    return SampleRate.NoSampleRate;
                }

                // Returns the viewer's enum value directly. The NoSampleRate result above only
                // appears when there is no viewer at all.
                return sampleRateSetting.GetValue();
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------------------------------------
        #region Event Handlers

        void RespondToCapabilitiesSettingChanged(object sender, EventArgs e)
        {
            // The binding refresh for Current goes through UpdateUI before the CurrentChanged
            // event is raised synchronously to its listeners.
            UpdateUI(UpdateCurrentProperty, false);
            RaisePropertyChanged();
        }
        #endregion

        #region Events

        public event EventHandler CurrentChanged;

        private void RaisePropertyChanged()
        {
            // Taking a local copy means a concurrent unsubscribe cannot leave the delegate null
            // between the check and the call.
            EventHandler handler = CurrentChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------------------------------------
        #region Methods

        #region overhrides

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the managed path detaches from ValueChanged. The try/finally keeps
                // base.Dispose running even if detaching throws.
                if (disposing)
                {
                    // Managed Objects
                    EnumSettingViewer<SampleRate> sampleRateSetting = SettingViewer;
                    if(sampleRateSetting != null)
                    {
                        sampleRateSetting.ValueChanged -= RespondToCapabilitiesSettingChanged;
                    }
                   
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged with the literal name of Current, so renaming the property
        /// requires changing this string too.
        /// </summary>
        private void UpdateCurrentProperty()
        {
            OnPropertyChanged("Current");
        }
        #endregion
    }
}
