using System;
using System.Windows.Controls;

using PRIRORA.WpfCustomControls;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// Connects LedSwitchAssignerControlViewModel with LedSwitch
    /// </summary>
    public class LedSwitchAssignerControlVmConnector
    {
        /// <summary>
        /// Null until SetDataContext is given a view model; every send is skipped while null.
        /// </summary>
        private LedSwitchAssignerControlViewModel dataContext;
        private readonly BitmapButton ledSwitch;

        public LedSwitchAssignerControlVmConnector(BitmapButton bmpButton)
        {
            ledSwitch = bmpButton;
        }

        /// <summary>
        /// Detaches handlers from the previous view model before swapping, so an old view model
        /// cannot keep driving this switch; passing null just detaches. Setting the same view model
        /// again detaches and reattaches, so handlers are never doubled.
        /// </summary>
        public void SetDataContext(LedSwitchAssignerControlViewModel dc)
        {
            if (dataContext != null)
            {
                UnregisterEvents();
            }

            dataContext = dc;

            if (dataContext != null)
            {
                RegisterEvents();
            }
        }

        /// <summary>
        /// Sends the complete switch press and release to the wanted channel.
        /// </summary>
        public void SendPressAndRelease()
        {
            // Sends only when input is valid; otherwise the press is dropped silently.
            if (dataContext != null &&
                    dataContext.InputValid == InputValidity.InputValid)
            {
                // The whole press and release is sent through the view model's SendPress, not
                // through SendPrePress plus SendRelease.
                dataContext.SendPress();
            }
        }

        /// <summary>
        /// Sends the button press to the wanted channel/s
        /// </summary>
        public void SendPress()
        {
            if (dataContext != null &&
                    dataContext.InputValid == InputValidity.InputValid)
            {
                // Only the press half is sent here; SendRelease must follow to complete it.
                dataContext.SendPrePress();
            }
        }

        /// <summary>
        /// Sends the button releaseto the wanted channel
        /// </summary>
        public void SendRelease()
        {
            if (dataContext != null &&
                    dataContext.InputValid == InputValidity.InputValid)
            {
                dataContext.SendRelease();
            }
        }

        /// <summary>
        /// Enables ot disables a LedSwitch depending on output valid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOutputValidityChanged(object sender, EventArgs e)
        {
            // Runs only while subscribed, so dataContext is not null here. The switch is enabled
            // only for OutputValidity.OutputValid; every other value disables it.
            ledSwitch.IsEnabled = dataContext.OutputValid == OutputValidity.OutputValid;
        }

        /// <summary>
        /// Handles updates from LedBoolState to LedSwitch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBoolLedStateChanged(object sender, EventArgs e)
        {
            // Mirrors the view model's LED state onto the switch; nothing here sends it back.
            ledSwitch.Checked = dataContext.BoolLedState;
        }

        /// <summary>
        /// Registers all handled events
        /// </summary>
        private void RegisterEvents()
        {
            // Handlers are attached without reading current values, so the switch's lit and
            // enabled state stay as they were until the first change event.
            dataContext.BoolLedStateChanged += OnBoolLedStateChanged;
            dataContext.OutputValidityChanged += OnOutputValidityChanged;
        }

        /// <summary>
        /// Unregisters all handled events
        /// </summary>
        private void UnregisterEvents()
        {
            dataContext.BoolLedStateChanged -= OnBoolLedStateChanged;
            dataContext.OutputValidityChanged -= OnOutputValidityChanged;
        }
    }
}
