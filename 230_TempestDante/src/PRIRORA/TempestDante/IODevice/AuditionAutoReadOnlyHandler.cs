/*
 * Makes a set of device parameters read-only while a boolean audition parameter is on, and
 * releases them when it turns off. The constructor subscribes to the audition parameter's
 * preview-value event, and each event pushes the new state to every listed parameter. Turning
 * audition off also calls SuspendStateOwnershipForOneUpdate on each parameter. Dispose removes the
 * subscription.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.TempestDante.IODevice
{
    public sealed class AuditionAutoReadOnlyHandler : HardwareObject
    {
        #region Private Fields

        /// <summary>
        /// The parameter whose preview value decides the read-only state; it is passed to
        /// UpdateReadOnly with each change.
        /// </summary>
        private readonly BoolDeviceParameter<bool> auditionDeviceParameter;
        /// <summary>
        /// Parameters locked while audition is on; the constructor reads its Length, so it must not
        /// be null.
        /// </summary>
        private readonly DeviceParameter[] disabledParameters;

        #endregion

        #region Public Methods

        public AuditionAutoReadOnlyHandler(BoolDeviceParameter<bool> auditionParameter, DeviceParameter[] auditionDisabledParameters)
        {
            PriroraAssert.Assert(auditionParameter != null);

            auditionDeviceParameter = auditionParameter;
            disabledParameters = auditionDisabledParameters;

            // With nothing to lock, no handler is attached and the object stays inert until
            // disposed.
            if (disabledParameters.Length == 0)
            {
                return;
            }

            auditionDeviceParameter.PreviewValueUpdated += OnAuditionPreviewValueUpdated;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs for every preview update, including ones that repeat the current state, so
        /// UpdateReadOnly may be called with an unchanged value.
        /// </summary>
        private void UpdateDisabledParameters(bool auditionOn)
        {
            foreach (DeviceParameter parameter in disabledParameters)
            {
                parameter.UpdateReadOnly(auditionDeviceParameter, auditionOn, true);

                // Ownership is suspended only on the off transition, after the read-only state has
                // been cleared.
                if (!auditionOn)
                {
                    parameter.SuspendStateOwnershipForOneUpdate();
                }
            }
        }

        private void OnAuditionPreviewValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateDisabledParameters(e.Value);
        }

        #endregion

        #region DisposableObject Overrides

        /// <summary>
        /// Unsubscribing on the managed path stops the audition parameter from holding this handler
        /// alive; base disposal runs even if that throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    auditionDeviceParameter.PreviewValueUpdated -= OnAuditionPreviewValueUpdated;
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
