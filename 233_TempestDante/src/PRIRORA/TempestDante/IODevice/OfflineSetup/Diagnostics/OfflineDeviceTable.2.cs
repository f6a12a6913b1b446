/*
 * Formats offline device configurations as a console table. One static Tabulator is defined with
 * two arrays of columns. The first array holds id, networked state, contract and device name. The
 * second holds device id, whether the device was ever networked, and input and output counts.
 * Print passes the verbose flag to Tabulate along with these column sets. The input and output
 * cells come from GetCapability, which walks the device's settings chain and yields null at the
 * first missing link instead of throwing.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal static class OfflineDeviceTable 
    {
        /// <summary>
        /// Built once when the type initialises and shared by every Print call from any command.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> tabulator =
            new Tabulator<ISpecifiesOfflineDevice>(
                new ColumnDefinition<ISpecifiesOfflineDevice>[] {
                    new ColumnDefinition<ISpecifiesOfflineDevice>( 
                        "id", v => v.Uid ), 
                    new ColumnDefinition<ISpecifiesOfflineDevice>( 
                        "networked", v => v.IsNetworked.ToCheckMarkString() ), 
                    new ColumnDefinition<ISpecifiesOfflineDevice>( 
                        "contract", v => v.DeviceLink.Contract ), 
                    new ColumnDefinition<ISpecifiesOfflineDevice>( 
                        "device name", v => v.DeviceLink.ResolutionData.DeviceName ) 
                },
                new ColumnDefinition<ISpecifiesOfflineDevice>[] {
                    new ColumnDefinition<ISpecifiesOfflineDevice>( 
                        "device id", v => v.DeviceLink.ResolutionData.DeviceId ), 
                    new ColumnDefinition<ISpecifiesOfflineDevice>(
                        "ever networked", v => v.WasEverNetworked.ToCheckMarkString() ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>( 
                        "ins", v => GetCapability( v, c => c.NumInputs ) ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>( 
                        "outs", v => GetCapability( v, c => c.NumOutputs ) ) 
                }
            );

        /// <summary>
        /// Returns object so that a null result and a boxed int can share one cell type. For
        /// example, a device whose Settings is null yields null, while Dante settings with
        /// NumInputs 8 yield 8 when the selector is c =&gt; c.NumInputs.
        /// </summary>
        private static object GetCapability( ISpecifiesOfflineDevice device, Func<Capabilities, int> selector ) {
            OfflineDeviceSettings offlineDeviceSettings = device.Settings;

            if( offlineDeviceSettings == null )
                return null;

            // The as cast gives null when the linked settings are of a type other than
            // DanteDeviceSettings, so those devices also produce null.
            DanteDeviceSettings danteDeviceSettings = offlineDeviceSettings.LinkedDeviceSettings as DanteDeviceSettings;

            if( danteDeviceSettings == null )
                return null;

            Capabilities capabilities = danteDeviceSettings.Capabilities;

            if( capabilities == null )
                return null;

            // The selector runs only after Settings, the Dante settings and Capabilities have all
            // been found non-null.
            return selector( capabilities );
        }

        /// <summary>
        /// The verbose flag defaults to false, so callers that omit it get the same call as Devices
        /// without its verbose switch.
        /// </summary>
        public static void Print( IEnumerable<ISpecifiesOfflineDevice> devices, bool verbose = false) {
            Console.WriteLine( tabulator.Tabulate( devices, verbose ) );
        }
    }
}
