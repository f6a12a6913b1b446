/*
 * Formats offline device configurations as a console table. One Tabulator with eight column
 * definitions is built once in a static field, and each column is a lambda over
 * ISpecifiesOfflineDevice. Print hands the table the sequence together with the verbose flag.
 * GetCapability supplies the input and output counts by walking from the configuration's settings
 * to its Dante capabilities, yielding null at any missing step.
 */
namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    static class OfflineDeviceConfigurationPrinter
    {
        /// <summary>
        /// The table is static and shared by every Print call, so all calls use the same column
        /// set.
        /// </summary>
        static readonly Tabulator<ISpecifiesOfflineDevice> table=new Tabulator<ISpecifiesOfflineDevice>(
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>("id",config => config.Uid),
                new ColumnDefinition<ISpecifiesOfflineDevice>("networked",config => config.IsNetworked.ToCheckMarkString()),
                new ColumnDefinition<ISpecifiesOfflineDevice>("contract",config => config.DeviceLink.Contract),
                new ColumnDefinition<ISpecifiesOfflineDevice>("device name",config => config.DeviceLink.ResolutionData.DeviceName)
            },
            new ColumnDefinition<ISpecifiesOfflineDevice>("device id",config => config.DeviceLink.ResolutionData.DeviceId),
            new ColumnDefinition<ISpecifiesOfflineDevice>("ever networked",config => config.WasEverNetworked.ToCheckMarkString()),
            new ColumnDefinition<ISpecifiesOfflineDevice>("ins",config => GetCapability(config,capabilities => capabilities.NumInputs)),
            new ColumnDefinition<ISpecifiesOfflineDevice>("outs",config => GetCapability(config,capabilities => capabilities.NumOutputs)));

        /// <summary>
        /// Returns null instead of throwing when Settings is null, when LinkedDeviceSettings is not
        /// a DanteDeviceSettings, or when Capabilities is null. For example, a configuration whose
        /// linked settings are of another type shows null under both ins and outs. Otherwise the
        /// selector's int is returned boxed as object.
        /// </summary>
        static object GetCapability(ISpecifiesOfflineDevice config,Func<Capabilities,int> selector)
        {
            OfflineDeviceSettings live=config.Settings;
            if(live==null)
            {
                return null;
            }

            DanteDeviceSettings dlive=live.LinkedDeviceSettings as DanteDeviceSettings;
            if(dlive==null)
            {
                return null;
            }

            Capabilities capabilities=dlive.Capabilities;
            if(capabilities==null)
            {
                return null;
            }

            return selector(capabilities);
        }

        public static void Print(IEnumerable<ISpecifiesOfflineDevice> configs,bool verbose=false)
        {
            Console.WriteLine(OfflineDeviceConfigurationPrinter.table.Tabulate(configs,verbose));
        }
    }
}
