/*
 * Makes the parameters whose IDs are tagged ReadOnlyWhileAutoPadEngaged read-only whenever the
 * auto pad switch is engaged. The constructor only collects those parameters from the provider.
 * Nothing reacts until SetAutoPadParameter supplies the switch and subscribes to its preview
 * updates. From then on, each preview value is applied as the read-only flag of every collected
 * parameter. Dispose unsubscribes from the switch and clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
   
    public sealed class AutoPadReadOnlyHandler<TParameterId> : PRIRORA.IODevice.HardwareObject where TParameterId : struct
    {
        /// <summary>
        /// Stays null until SetAutoPadParameter runs, and is set back to null by Dispose.
        /// </summary>
        private PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter autoPadSwitch = null;
        private readonly PRIRORA.IODevice.Parameter.DeviceParameter[] readOnlyParameters;

        /// <summary>
        /// Construct an AutoPadReadOnlyHandler
        /// </summary>
        /// <param name="parametersProvider">The collection of parameters to be consulted</param>
        public AutoPadReadOnlyHandler(IHostsAccessibleDeviceParameters<TParameterId> parametersProvider)
        {
            PRIRORA.IODevice.Control.EnumeratedParametersCollection<TParameterId> byId = parametersProvider.ParametersById;
            readOnlyParameters = byId
                .Where(entry => readOnlyWhileAutoPadIds.Contains(entry.Key))
                .Select(entry => entry.Value)
                .ToArray();
        }

        /// <summary>
        /// This is a static initializer, so it runs once per closed generic type, before the
        /// constructor first runs, even though it appears below the constructor in the file.
        /// </summary>
        private static readonly HashSet<TParameterId> readOnlyWhileAutoPadIds = new HashSet<TParameterId>((from param in AttributeHelpers.GetFromEnumEntries<TParameterId, ReadOnlyWhileAutoPadEngagedAttribute>()
                                                                                                          where param.Value != null
                                                                                                          select param.Key).ToArray());

        /// <summary>
        /// Sets the autoPad parameter.
        /// 
        /// This is required in order to attempt to leave the derived values in the correct state when
        /// autoPad is engaged
        /// </summary>
        /// <param name="autoPadParameter">The AutoPad parameter device</param>
        public void SetAutoPadParameter(PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter autoPadParameter)
        {
            autoPadSwitch = autoPadParameter;
            // The handler is attached only to the switch passed here, and Dispose detaches it from
            // the switch stored last.
            autoPadSwitch.PreviewValueUpdated += this.OnAutoPadPreviewValueUpdated;
        }

        private void SetReadOnly(bool readOnly)
        {
            foreach (PRIRORA.IODevice.Parameter.DeviceParameter someParameter in readOnlyParameters)
            {
                // The switch is passed with the new flag, and, unlike the audition handler, no
                // ownership suspension follows.
                someParameter.UpdateReadOnly(autoPadSwitch, readOnly, true);
            }
        }

        private void OnAutoPadPreviewValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            // A true preview value (pad engaged) makes the parameters read-only, and false
            // releases them.
            this.SetReadOnly(e.Value);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The field is copied to a local before the null check. Clearing it afterwards
                    // makes a second Dispose skip the unsubscribe.
                    var attribute = autoPadSwitch;
                    if (attribute != null)
                    {
                        attribute.PreviewValueUpdated -= this.OnAutoPadPreviewValueUpdated;
                    }
                    autoPadSwitch = null;
                }
            }
            finally
            {
                // Runs in finally, so base cleanup still happens if detaching the handler throws.
                base.Dispose(disposing);
            }
        }
    }
}
