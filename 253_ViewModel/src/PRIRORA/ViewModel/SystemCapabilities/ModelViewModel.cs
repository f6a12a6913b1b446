/*
 * Exposes the system Model setting as a single shared, bindable instance. At construction it
 * listens to the capabilities viewer's CurrentModel for ValueChanged. Each change is turned into a
 * PropertyChanged for Current, sent through the base UpdateUI, and then a plain CurrentChanged
 * event. Current reads the viewer on each access rather than keeping a copy. In design mode there
 * is no viewer, so nothing is subscribed and Current yields Model.Unknown.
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
    /// This class exposes the current value of the Model enum flag from the environment and generates PropertyChanged events when it changes.
    /// </summary>
    public sealed class ModelViewModel : UIFramework.ViewModel
    {
        #region Constructors

        private ModelViewModel()
        {
            EnumSettingViewer<Model> modelSetting = SettingViewer;
            if (modelSetting != null)
            {
                modelSetting.ValueChanged += RespondToCapabilitiesSettingChanged;
            }
        }
        #endregion

        #region fields
        /// <summary>
        /// The static initializer runs the private constructor exactly once, so the ValueChanged
        /// subscription is shared by everything that reads Instance.
        /// </summary>
        private static readonly ModelViewModel s_instance = new ModelViewModel();
        #endregion

        #region Properties

        #region static

        public static ModelViewModel Instance
        {
            get
            {
                return s_instance;
            }
        }

        private static EnumSettingViewer<Model> SettingViewer
        {
            get
            {
                if (ProcessUtil.IsInDesignMode)
                {
                    return null;
                }

                // The viewer comes from the capabilities viewer, not from the system settings
                // viewer used for sample rate and Dante, and it is fetched again on every access.
                return SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel;
            }
        }
        #endregion

        /// <summary>
        /// Gets the current System Model.
        /// </summary>
        public Model Current
        {
            get
            {
                EnumSettingViewer<Model> modelSetting = SettingViewer;

                if(modelSetting == null)
                {
                    // Design mode, or no viewer at all, reads as Model.Unknown rather than
                    // throwing.
                    return Model.Unknown;
                }

                // No value is cached here, so a binding that re-reads Current after the
                // notification gets whatever the viewer holds at that moment.
                return modelSetting.GetValue();
            }
        }
        #endregion
        //-----------------------------------------------------------------------------------------------------------------
        #region Event Handlers

        void RespondToCapabilitiesSettingChanged(object sender, EventArgs e)
        {
            // Requests the binding notification first, through UpdateUI with false as its second
            // argument, then calls CurrentChanged listeners synchronously.
            UpdateUI(UpdateCurrentProperty, false);
            RaisePropertyChanged();
        }
        #endregion

        #region Events

        public event EventHandler CurrentChanged;

        private void RaisePropertyChanged()
        {
            // A local copy of the delegate keeps the null check and the invocation consistent if a
            // handler is removed concurrently.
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
                // The handler is detached only when disposing. The finally block guarantees the
                // base cleanup runs even if that detach throws.
                if (disposing)
                {
                    // Managed Objects
                    EnumSettingViewer<Model> modelSetting = SettingViewer;
                    if (modelSetting != null)
                    {
                        modelSetting.ValueChanged -= RespondToCapabilitiesSettingChanged;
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
