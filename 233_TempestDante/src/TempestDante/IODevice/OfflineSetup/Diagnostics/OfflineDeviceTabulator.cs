/*
 * Renders offline device configurations as a console table through one static Tabulator. That
 * tabulator is given two arrays of column definitions. The first holds id, networked state,
 * contract and device name. The second holds device id, the ever-networked flag and the input and
 * output counts. Print passes the caller's verbose flag to Tabulate along with the devices. The
 * ins and outs columns read their numbers through GetCapability, which follows the device's
 * settings down to Dante capabilities and yields null wherever that chain is incomplete.
 */
extern alias TempestDante_IODevice_OfflineSetup;
extern alias SolteRen;

using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using TempestDante_IODevice_OfflineSetup::PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal static class OfflineDeviceTabulator
    {
        /// <summary>
        /// Built once when the type initialises and shared by every Print call. Each
        /// ColumnDefinition pairs a header with a selector that is evaluated per row.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> DeviceTabulator = new Tabulator<ISpecifiesOfflineDevice>(new[]
                                                                                                                          {
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("id", device => device.Uid),
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("networked", device => device.IsNetworked.ToCheckMarkString()),
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("contract", device => device.DeviceLink.Contract),
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("device name", device => device.DeviceLink.ResolutionData.DeviceName)
                                                                                                                          },
                                                                                                                          new[]
                                                                                                                          {
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("device id", device => device.DeviceLink.ResolutionData.DeviceId),
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("ever networked", device => device.WasEverNetworked.ToCheckMarkString()),
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("ins", device => GetCapability(device,
                                                                                                                                                                                                           capabilities => capabilities.NumInputs)),
                                                                                                                              new ColumnDefinition<ISpecifiesOfflineDevice>("outs", device => GetCapability(device,
                                                                                                                                                                                                            capabilities => capabilities.NumOutputs))
                                                                                                                          });

        /// <summary>
        /// Returns object so that a null cell can be produced when the device has no Settings, when
        /// its linked settings are not DanteDeviceSettings, or when the capabilities are null.
        /// Otherwise the selected int is returned boxed. For example, a device whose
        /// LinkedDeviceSettings is some other settings type gets null in both its ins and outs
        /// cells.
        /// </summary>
        private static object GetCapability(ISpecifiesOfflineDevice device,
                                            Func<Capabilities, int>  selector)
        {
            OfflineDeviceSettings     settings;
            DanteDeviceSettings       dSettings;
            Capabilities              caps;
            
            if ((settings = device.Settings) == null)
                return null;

            // The as-cast yields null instead of throwing when the linked settings are not Dante
            // settings. The check below turns that into a null cell.
            dSettings = settings.LinkedDeviceSettings as DanteDeviceSettings;

            if (dSettings == null)
                return null;

            caps = dSettings.Capabilities;

            // The object cast gives both branches of the conditional a common type, so the int
            // from the selector is boxed rather than clashing with null.
            return caps == null ? null : (object) selector(caps);
        }

        /// <summary>
        /// verbose defaults to false. The finished table text is written with a single
        /// Console.WriteLine.
        /// </summary>
        public static void Print(IEnumerable<ISpecifiesOfflineDevice> devices,
                                 bool                                 verbose = false)
        {
            Console.WriteLine(DeviceTabulator.Tabulate(devices, verbose));
        }
    }
}
