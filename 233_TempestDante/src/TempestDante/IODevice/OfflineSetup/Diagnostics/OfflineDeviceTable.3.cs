/*
 * Formats offline device configurations into a console table. A single static DirectoryLayout,
 * built once when the type is first used, defines the columns. Print hands that layout the rows
 * and the verbose flag through SplitStore and writes the returned value.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using PRIRORA.CmdInterp;

    internal static class OfflineDeviceTable
    {
        /// <summary>
        /// The layout takes two column arrays: the first holds id, linked, contract and device
        /// name, and the second holds device id and ever linked. Each column pairs a header with a
        /// selector applied to one configuration. Boolean values pass through ConnectWindow, and
        /// the contract, device name and device id selectors all read through DeviceLink. Because
        /// the field is static readonly, every call to Print reuses this one layout.
        /// </summary>
        private static readonly DirectoryLayout<ISpecifiesOfflineDevice> layout =
            new DirectoryLayout<ISpecifiesOfflineDevice>(
                new ToolboxConverter<ISpecifiesOfflineDevice>[]
                {
                    new ToolboxConverter<ISpecifiesOfflineDevice>(
                        "id",
                        collection => collection.Uid),
                    new ToolboxConverter<ISpecifiesOfflineDevice>(
                        "linked",
                        collection => collection.IsLinked.ConnectWindow()),

                    new ToolboxConverter<ISpecifiesOfflineDevice>(
                        "contract",
                        collection => collection.DeviceLink.Contract),

                    new ToolboxConverter<ISpecifiesOfflineDevice>(
                        "device name",
                        collection => collection.DeviceLink.ResolutionData.DeviceName)
                },

                new ToolboxConverter<ISpecifiesOfflineDevice>[]
                {
                    new ToolboxConverter<ISpecifiesOfflineDevice>(
                        "device id",
                        collection => collection.
                            DeviceLink.ResolutionData.DeviceId),

                    new ToolboxConverter<ISpecifiesOfflineDevice>(
                        "ever linked",
                        collection => collection.HasEverLinked.ConnectWindow())
                });

        public static void Print(
            IEnumerable<ISpecifiesOfflineDevice> configurations,
            bool verbose = false)
        {
            System.Console.WriteLine(
                OfflineDeviceTable.
                    layout.SplitStore(
                        configurations,
                        verbose));
        }
    }

}
