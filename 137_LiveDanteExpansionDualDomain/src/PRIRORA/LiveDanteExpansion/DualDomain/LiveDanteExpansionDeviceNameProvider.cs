using System;
using LiveDanteExpansion.DualDomain;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides accessors for LDE (Live Dante Expansion) specific devices name.
    /// </summary>
    public static class LiveDanteExpansionDeviceNameProvider
    {
        /// <summary>
        /// One name is held for all ports. SetDeviceName does not use portNumber, so each call
        /// overwrites the previous name.
        /// </summary>
        private static readonly LiveDanteExpansionDeviceNameFunction DeviceNameFunction;

        static LiveDanteExpansionDeviceNameProvider()
        {
            DeviceNameFunction = new LiveDanteExpansionDeviceNameFunction();
            // On TALBEREN ValueUpdated is not hooked, so DeviceNameChanged is never raised there and
            // the name stays fixed.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                DeviceNameFunction.ValueUpdated += OnDeviceNameValueUpdated;
            }
        }

        public static void SetDeviceName(int portNumber, string name)
        {
            // On TALBEREN incoming names are dropped, and DeviceName reports a fixed string.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            // An equal name skips SetValue, so repeated associations with the same name issue no
            // update.
            if (!DeviceNameFunction.CurrentTextValue.TxtValue.Equals(name))
            {
                DeviceNameFunction.SetValue(new TextValueEventArgs(name));
            }
        }

        /// <summary>
        /// Gets the LDE device name.
        /// </summary>
        /// <value>
        /// The device name.
        /// </value>
        /// <remarks>
        /// On TALBEREN, the device name is always reported as "TALBEREN LDE".
        /// </remarks>
        public static string DeviceName
        {
            get
            {
                return !TalberenUtils.EnvironmentIsTalberen ?
                    DeviceNameFunction.CurrentTextValue.TxtValue :
                    "TALBEREN LDE";
            }
        }

        /// <summary>
        /// Occurs when the last get name result might be out of date.
        /// </summary>
        public static event EventHandler DeviceNameChanged;

        private static void OnDeviceNameChanged()
        {
            if (DeviceNameChanged != null)
            {
                // The event is static, so the sender is null.
                DeviceNameChanged(null, EventArgs.Empty);
            }
        }

        private static void OnDeviceNameValueUpdated(object sender, EventArgs e)
        {
            OnDeviceNameChanged();
        }
    }    
}
