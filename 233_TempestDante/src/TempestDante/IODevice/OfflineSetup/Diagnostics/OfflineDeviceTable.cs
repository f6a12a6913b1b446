/*
 * Formats offline device configurations as a console table. One static Tabulator is built once
 * from two arrays of column definitions: a summary set and a set of further device details.
 * PrintConfigurations passes the configurations and the caller's verbose flag to that Tabulator
 * and writes the resulting text to the console.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
    using System.Collections.Generic;
    using DeviceCapabilities = PRIRORA.NetworkTypes.IODevice.Capabilities;
    using System;
    using PRIRORA.CmdInterp.OutputFormatting;

    internal static class OfflineDeviceTable
    {
        /// <summary>
        /// The columns are split into two arrays, and the verbose flag that Tabulate receives from
        /// PrintConfigurations goes with this split between summary columns and additional ones.
        /// </summary>
        private static readonly Tabulator< ISpecifiesOfflineDevice > tabulator = new Tabulator< ISpecifiesOfflineDevice >(
            new []
            {
                new ColumnDefinition< ISpecifiesOfflineDevice >( "id", configuration => configuration.Uid ),
                new ColumnDefinition< ISpecifiesOfflineDevice >( "networked", configuration => configuration.IsNetworked.ToCheckMarkString() ),
                new ColumnDefinition< ISpecifiesOfflineDevice >( "contract", configuration => configuration.DeviceLink.Contract ),
                new ColumnDefinition< ISpecifiesOfflineDevice >( "device name", configuration => configuration.DeviceLink.ResolutionData.DeviceName )
            },
            new []
            {
                new ColumnDefinition< ISpecifiesOfflineDevice >( "device id", configuration => configuration.DeviceLink.ResolutionData.DeviceId ),
                new ColumnDefinition< ISpecifiesOfflineDevice >( "ever networked", configuration => configuration.WasEverNetworked.ToCheckMarkString() ),
                new ColumnDefinition< ISpecifiesOfflineDevice >( "ins", configuration => GetCapabilityValue( configuration, capabilities => capabilities.NumInputs )),
                new ColumnDefinition< ISpecifiesOfflineDevice >( "outs", configuration => GetCapabilityValue( configuration, capabilities => capabilities.NumOutputs ))
            }
        );

        /// <summary>
        /// Reads a capability count for the ins and outs columns. It walks from Settings to
        /// LinkedDeviceSettings, which must be a DanteDeviceSettings, and then to Capabilities. Any
        /// null step, or linked settings of another type, yields null instead of a number, so a
        /// configuration without settings still gets a row.
        /// </summary>
        private static Object GetCapabilityValue( ISpecifiesOfflineDevice configuration, Func< DeviceCapabilities, Int32 > selectValue )
        {
            var offlineDeviceSettings = configuration.Settings;

            if ( offlineDeviceSettings == null )
            {
                return ( null );
            }

            if (!( offlineDeviceSettings.LinkedDeviceSettings is DanteDeviceSettings danteDeviceSettings ))
            {
                return ( null );
            }

            var deviceCapabilities = danteDeviceSettings.Capabilities;

            if ( deviceCapabilities == null )
            {
                return ( null );
            }

            // The Int32 chosen by selectValue is boxed into the Object that the column definition
            // expects.
            return ( selectValue( deviceCapabilities ));
        }

        public static void PrintConfigurations( IEnumerable< ISpecifiesOfflineDevice > configurations, Boolean verbose = false )
        {
            Console.WriteLine( tabulator.Tabulate( configurations, verbose ));
        }
    }
}
