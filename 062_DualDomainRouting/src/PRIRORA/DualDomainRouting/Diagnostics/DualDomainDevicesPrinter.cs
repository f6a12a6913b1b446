/*
 * Prints DDR device configurations to the console as a table with one row per device. The columns
 * are TDM port, device name, and the channel count and starting offset of both the input and
 * output DDR channel configurations. The single-device overload wraps its argument in a
 * one-element array and calls the collection overload, so both overloads share one static
 * tabulator.
 */
namespace PRIRORA.DualDomainRouting.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.CmdInterp.OutputFormatting;

    public static class DualDomainDevicesPrinter
    {
        /// <summary>
        /// The columns are built once in the static initializer and reused on every call. Each
        /// Build call takes a selector for the nested channel configuration followed by a selector
        /// for one of its fields.
        /// </summary>
        private static readonly Tabulator<ISpecifiesDualDomainDevice> tabulator =
            new Tabulator<ISpecifiesDualDomainDevice>(
                new ColumnDefinition<ISpecifiesDualDomainDevice>("port", device => device.TdmPortNumber),
                new ColumnDefinition<ISpecifiesDualDomainDevice>("name", device => device.DeviceName),
                ColumnDefinition<ISpecifiesDualDomainDevice>.Build("inputs ddr count", device => device.DualDomainChannelsInputConfiguration, configuration => configuration.ChannelCount),
                ColumnDefinition<ISpecifiesDualDomainDevice>.Build("inputs ddr offset", device => device.DualDomainChannelsInputConfiguration, configuration => configuration.StartingChannelOffset),
                ColumnDefinition<ISpecifiesDualDomainDevice>.Build("outputs ddr count", device => device.DualDomainChannelsOutputConfiguration, configuration => configuration.ChannelCount),
                ColumnDefinition<ISpecifiesDualDomainDevice>.Build("outputs ddr offset", device => device.DualDomainChannelsOutputConfiguration, configuration => configuration.StartingChannelOffset));

        public static void Print(IEnumerable<ISpecifiesDualDomainDevice> specifiers)
        {
            // Tabulate returns the table as text, which is written followed by a newline.
            Console.WriteLine(tabulator.Tabulate(specifiers));
        }

        public static void Print(ISpecifiesDualDomainDevice specifier)
        {
            // A single device gets the same headers as the list form, with that device as the only
            // input.
            Print(new[] { specifier });
        }
    }
}
