/*
 * Makes a set of device parameters read-only while an auto-pad switch parameter is on. The
 * constructor subscribes to the switch's preview-value event, and each event passes the new
 * boolean to UpdateReadOnly on every listed parameter. Unlike the audition handler, nothing else
 * happens when the switch turns off. Dispose unsubscribes and clears the switch reference.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    public sealed class AutoPadReadOnlyHandler : HardwareObject
    {
        #region Private Fields

        /// <summary>
        /// Not readonly because Dispose sets it to null after unsubscribing.
        /// </summary>
        private SwitchDeviceParameter autoPadDeviceParameter;
        /// <summary>
        /// Parameters locked while auto-pad is on; must not be null since its Length is read.
        /// </summary>
        private readonly DeviceParameter[] disabledParameters;

        #endregion

        #region Public Methods

        public AutoPadReadOnlyHandler(SwitchDeviceParameter autoPadParameter, DeviceParameter[] autoPadDisabledParameters)
        {
            PriroraAssert.Assert(autoPadParameter != null);

            autoPadDeviceParameter = autoPadParameter;
            disabledParameters = autoPadDisabledParameters;

            // An empty list leaves the handler unsubscribed.
            if (disabledParameters.Length == 0)
            {
                return;
            }

            autoPadDeviceParameter.PreviewValueUpdated += OnAutoPadPreviewValueUpdated;
        }

        #endregion

        #region Private Methods

        private void UpdateDisabledParameters(bool autoPadOn)
        {
            foreach (DeviceParameter parameter in disabledParameters)
            {
                // Each parameter receives the switch as the controlling parameter together with
                // the new on/off state.
                parameter.UpdateReadOnly(autoPadDeviceParameter, autoPadOn, true);
            }
        }

        private void OnAutoPadPreviewValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateDisabledParameters(e.Value);
        }

        #endregion

        #region DisposableObject Overrides

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The null check makes a second Dispose call skip the unsubscribe, because the
                // first call cleared the field.
                if (disposing && autoPadDeviceParameter != null)
                {
                    autoPadDeviceParameter.PreviewValueUpdated -= OnAutoPadPreviewValueUpdated;
                    autoPadDeviceParameter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
