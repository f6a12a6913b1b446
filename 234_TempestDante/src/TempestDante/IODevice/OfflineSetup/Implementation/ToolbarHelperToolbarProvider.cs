/*
 * Implements the settings interface explicitly, so both ApplySettings overloads are reachable only
 * through an interface reference; the single-settings overload always throws
 * NotSupportedException.
 */
using System;

using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class ToolbarHelperToolbarProvider :
   IAppliesOfflineDevicesSettings
    {
        /// <exception cref="NotSupportedException"/>
        ISpecifiesOfflineDevice IAppliesOfflineDevicesSettings.ApplySettings(
       OfflineDeviceSettings settings) { throw new NotSupportedException(); }

        /// <summary>
        /// Empty body: the collection passed here is ignored and no exception is raised.
        /// </summary>
        void IAppliesOfflineDevicesSettings.ApplySettings(
       OfflineDeviceSettingsCollection settings) { }
    }
}
