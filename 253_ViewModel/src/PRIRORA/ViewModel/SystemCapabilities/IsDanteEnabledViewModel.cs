/*
 * Publishes, as one shared instance, whether the IsDanteEnabled setting is on, so views can bind
 * to Current. The private constructor subscribes to the setting viewer's ValueChanged. Each change
 * requests a PropertyChanged for Current through the base UpdateUI and then raises CurrentChanged.
 * In design mode no viewer is found, so nothing is subscribed and Current reads false.
 */
using PRIRORA.UtilsLib;
using System;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.ViewModel.SystemCapabilities
{
    /// <summary>
    /// This class exposes the current value of the IsDanteEnabled setting from the environment and generates PropertyChanged events when it changes.
    /// </summary>
    public sealed class IsDanteEnabledViewModel : UIFramework.ViewModel
    {
        #region Constructors

        private IsDanteEnabledViewModel()
        {
            BoolSettingViewer isDanteEnabledSetting = IsDanteEnabledSettingViewer;
            if (isDanteEnabledSetting != null)
            {
                isDanteEnabledSetting.ValueChanged += RespondToCapabilitiesSettingChanged;
            }
        }
        #endregion
        

        #region fields
        /// <summary>
        /// Built once by the static initializer, before Instance is first read, so there is one
        /// subscription for every caller of Instance.
        /// </summary>
        private static readonly IsDanteEnabledViewModel s_instance = new IsDanteEnabledViewModel();
        #endregion

        #region Properties

        #region static

        public static IsDanteEnabledViewModel Instance
        {
            get
            {
                return s_instance;
            }
        }

        private static BoolSettingViewer IsDanteEnabledSettingViewer
        {
            get
            {
                // Returning null here lets the constructor, Current and Dispose all skip the
                // setting inside a designer. Outside it, the viewer is looked up afresh on each
                // call rather than cached.
                if (ProcessUtil.IsInDesignMode)
                {
                    return null;
                }
                return SystemSettingsViewer.TheSettingsViewer.IsDanteEnabled;
            }
        }
        #endregion

        public bool Current
        {
            get
            {
                BoolSettingViewer isDanteEnabledSetting = IsDanteEnabledSettingViewer;
                // The && short-circuits to false when there is no viewer, so GetBoolValue is only
                // called on a real setting object.
                return isDanteEnabledSetting != null && isDanteEnabledSetting.GetBoolValue();
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------------------------------------
        #region Event Handlers

        private void RespondToCapabilitiesSettingChanged(object sender, EventArgs e)
        {
            // The PropertyChanged for Current is handed to the base UpdateUI first. CurrentChanged
            // subscribers are then called directly, on whatever thread raised ValueChanged.
            UpdateUI(UpdateCurrentProperty, false);
            RaisePropertyChanged();
        }
        #endregion

        #region Events

        public event EventHandler CurrentChanged;

        private void RaisePropertyChanged()
        {
            // Copying the delegate to a local means a subscriber removed on another thread between
            // the null check and the call cannot turn the invocation into a null call.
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
                // Unsubscribing happens only on the disposing path, and the finally block makes
                // sure base.Dispose still runs if removing the handler throws.
                if (disposing)
                {
                    // Managed Objects
                    BoolSettingViewer isDanteEnabledSetting = IsDanteEnabledSettingViewer;
                    if (isDanteEnabledSetting != null)
                    {
                        isDanteEnabledSetting.ValueChanged -= RespondToCapabilitiesSettingChanged;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        private void UpdateCurrentProperty()
        {
            OnPropertyChanged("Current");
        }
        #endregion
    }
}
