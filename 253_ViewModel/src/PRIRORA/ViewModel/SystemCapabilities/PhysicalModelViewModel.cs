/*
 * Offers the system PhysicalModel setting as one shared view model whose Current property views
 * can bind to. The constructor attaches to the physical-model viewer's ValueChanged. Each change
 * produces a PropertyChanged for Current, through the base UpdateUI, followed by CurrentChanged.
 * Reads of Current query the viewer each time. When the process is in design mode, the viewer
 * lookup returns null: no handler is attached and Current returns PhysicalModel.Unknown.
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
    /// This class exposes the current value of the PhysicalModel enum flag from the environment and generates PropertyChanged events when it changes.
    /// </summary>
    public sealed class PhysicalModelViewModel : UIFramework.ViewModel
    {
        /// <summary>
        /// This static field is declared before the constructor but behaves as in the sibling
        /// classes: it is initialised once by the type's static initialisation, and that single
        /// construction performs the only subscription.
        /// </summary>
        private static readonly PhysicalModelViewModel s_instance = new PhysicalModelViewModel();
        private PhysicalModelViewModel() 
        {
            EnumSettingViewer<PhysicalModel> physicalModelSetting = SettingViewer;
            if (physicalModelSetting != null)
            {
                physicalModelSetting.ValueChanged += RespondToCapabilitiesSettingChanged;
            }
        }
        #region fields

        #endregion

        #region Properties

        #region static

        public static PhysicalModelViewModel Instance
        {
            get
            {
                return s_instance;
            }
        }

        private static EnumSettingViewer<PhysicalModel> SettingViewer
        {
            get
            {
                // Null in design mode is the single signal the constructor, Current and Dispose
                // use to leave the setting alone.
                if (ProcessUtil.IsInDesignMode)
                {
                    return null;
                }

                // The source is PhysicalModelSettingViewer's current viewer, looked up on each
                // access, unlike the capabilities and system settings viewers used by the other
                // capability view models.
                return PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer;
            }
        }
        #endregion

        /// <summary>
        /// Gets the current System Physical Model.
        /// </summary>
        public PhysicalModel Current
        {
            get
            {
                EnumSettingViewer<PhysicalModel> setting = SettingViewer;

                if (setting == null)
                {
                    // Design mode, or a missing viewer, reads as PhysicalModel.Unknown.
                    return PhysicalModel.Unknown;
                }

                // When the viewer exists, its current enum value is returned as-is, with no
                // caching or mapping.
                return setting.GetValue();
                
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------------------------------------
        #region Event Handlers

        void RespondToCapabilitiesSettingChanged(object sender, EventArgs e)
        {
            // First asks the base UpdateUI to run UpdateCurrentProperty, which raises the
            // PropertyChanged for Current. Then it notifies CurrentChanged listeners directly on
            // the calling thread.
            UpdateUI(UpdateCurrentProperty, false);
            RaisePropertyChanged();
        }
        #endregion

        #region Events

        public event EventHandler CurrentChanged;

        private void RaisePropertyChanged()
        {
            // Reading the event into a local before testing it avoids a null invocation if the
            // last subscriber unsubscribes between the test and the call.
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
                // The ValueChanged handler is removed only on an explicit dispose, and
                // base.Dispose runs in finally whether or not that removal succeeds.
                if (disposing)
                {
                    // Managed Objects
                    EnumSettingViewer<PhysicalModel> physicalModelSetting = SettingViewer;
                    if (physicalModelSetting != null)
                    {
                        physicalModelSetting.ValueChanged -= RespondToCapabilitiesSettingChanged;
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
        /// The property name string must match Current exactly for bindings to refresh.
        /// </summary>
        private void UpdateCurrentProperty()
        {
            OnPropertyChanged("Current");
        }
        #endregion
    }
}
