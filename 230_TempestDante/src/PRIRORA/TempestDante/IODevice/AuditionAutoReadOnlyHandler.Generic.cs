/*
 * Makes a set of device parameters read-only while audition mode is on. Once per parameter-ID enum
 * type, the static constructor collects the IDs tagged ReadOnlyDuringAudition and the single ID
 * tagged as providing audition mode state. Each instance looks up the audition parameter and the
 * tagged parameters from its provider. It then subscribes to the audition parameter's preview
 * updates, so every change flips the read-only flag of those parameters. Dispose removes the
 * handler.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.JalveVik.Annotations;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class AuditionAutoReadOnlyHandler<TParameterId> : PRIRORA.IODevice.HardwareObject
        where TParameterId : struct
    {
        private static readonly HashSet<TParameterId> readOnlyDuringAuditionIds;
        private static readonly TParameterId auditionModeParameterId;
        private readonly PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool> auditionModeParameter;
        private readonly PRIRORA.IODevice.Parameter.DeviceParameter[] readOnlyParameters;

        static AuditionAutoReadOnlyHandler()
        {
            // Keeps the enum entries whose attribute value is not null. For example, if members A
            // and B carry the attribute, the set is {A, B}.
            readOnlyDuringAuditionIds = new HashSet<TParameterId>(AttributeHelpers.GetFromEnumEntries<TParameterId, ReadOnlyDuringAuditionAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => entry.Key)
                .ToArray());
            try
            {
                // First throws InvalidOperationException when no entry carries the attribute, and
                // the catch turns that into an assertion failure. If several entries are tagged,
                // the first one returned is used.
                auditionModeParameterId = AttributeHelpers.GetFromEnumEntries<TParameterId, ProvidesAuditionModeStateAttribute>()
                    .First(entry => entry.Value != null)
                    .Key;
            }
            catch (InvalidOperationException)
            {
                PriroraAssert.Assert(false, "At least one entry in the parameter ID enum must be attributed as " + typeof(ProvidesAuditionModeStateAttribute));
            }
        }

        public AuditionAutoReadOnlyHandler(IHostsAccessibleDeviceParameters<TParameterId> parametersProvider)
        {
            auditionModeParameter = parametersProvider.GetDeviceParameter<PRIRORA.IODevice.Parameter.BoolDeviceParameter<bool>>(auditionModeParameterId);
            // The provider must resolve the audition ID to a BoolDeviceParameter<bool>. A null
            // result stops construction with an ArgumentException.
            if (auditionModeParameter == null)
            {
                throw new ArgumentException(auditionModeParameterId + " must be associated with one provided parameter", "parametersProvider");
            }
            PRIRORA.IODevice.Control.EnumeratedParametersCollection<TParameterId> byId = parametersProvider.ParametersById;
            // Only IDs that the provider actually hosts survive. With tagged IDs {A, B} and a
            // provider holding A and C, this array holds only A's parameter.
            readOnlyParameters = byId
                .Where(entry => readOnlyDuringAuditionIds.Contains(entry.Key))
                .Select(entry => entry.Value)
                .ToArray();
            // When there is nothing to toggle, the handler is never attached, so audition changes
            // leave this instance idle.
            if (readOnlyParameters.Length == 0)
            {
                return;
            }
            auditionModeParameter.PreviewValueUpdated += new EventHandler<ParameterValueUpdatedPreviewEventArgs<bool>>(this.OnAuditionModePreviewValueUpdated);
        }

        private void SetReadOnly(bool readOnly)
        {
            foreach (PRIRORA.IODevice.Parameter.DeviceParameter someParameter in this.readOnlyParameters)
            {
                someParameter.UpdateReadOnly(this.auditionModeParameter, readOnly, true);
                // Only when read-only is being lifted is each parameter also asked to suspend
                // state ownership for one update, and that request comes after the read-only
                // change.
                if (!readOnly)
                {
                    someParameter.SuspendStateOwnershipForOneUpdate();
                }
            }
        }

        private void OnAuditionModePreviewValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            this.SetReadOnly(e.Value);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // A newly built delegate over the same target and method still removes the
                    // earlier subscription, because delegates compare by target and method.
                    auditionModeParameter.PreviewValueUpdated -= new EventHandler<ParameterValueUpdatedPreviewEventArgs<bool>>(this.OnAuditionModePreviewValueUpdated);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
