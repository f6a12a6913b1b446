/*
 * Prints a diagnostic table of devices to the console, with one row per device. A single static
 * Tabulator holds every column definition, split into two arrays, and is built once. Print passes
 * the devices and the verbose flag to its Tabulate method and writes the text it returns. The
 * private helpers format the cells that need more than a single property read.
 */
using System;
using System.Collections.Generic;

using PRIRORA.DanteDotNet.ConMon;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device.Diagnostics
{
    public static class DevicesPrinter
    {
        #region constants

        /// <summary>
        /// Each column pairs a header with a selector over the device. The Build overloads take a
        /// selector and then a formatter applied to the selected value: the protocol column reads
        /// ReceivedContract and then its ProtocolVersion, and the valid column passes State to
        /// FormatValidity.
        /// </summary>
        private static readonly Tabulator<RenraTroDevice> deviceTable =
            new Tabulator<RenraTroDevice>(
                new ColumnDefinition<RenraTroDevice>[]
                {
                    new ColumnDefinition<RenraTroDevice>("name"	, e => e.Name),
                    new ColumnDefinition<RenraTroDevice>("device id", e => e.DeviceId),
                    ColumnDefinition<RenraTroDevice>.
                        Build("valid", e => e.State, FormatValidity)
                },
                new ColumnDefinition<RenraTroDevice>[]
                {
                    new ColumnDefinition<RenraTroDevice>("agreement"	, e => e.CommsContractNegotiator.AgreementStatus),
                    ColumnDefinition<RenraTroDevice>.Build("protocol"	, e => e.CommsContractNegotiator.ReceivedContract, e => e.ProtocolVersion),
                    ColumnDefinition<RenraTroDevice>.Build("contract"	, e => e.CommsContractNegotiator.ReceivedContract, e => e.DeviceContractVersion),
                    ColumnDefinition<RenraTroDevice>.Build("sup'ted contracts"	, e => e.CommsContractNegotiator, e => e.SupportedDeviceContractVersions.AsString(false, false, " ")),
                    new ColumnDefinition<RenraTroDevice>("composition"	, FormatComposition),
                    new ColumnDefinition<RenraTroDevice>("online", e => e.IsOnline.ToYNString()),
                    new ColumnDefinition<RenraTroDevice>("o/setup", e => e.AllowsOfflineChanges.ToYNString()),
                    new ColumnDefinition<RenraTroDevice>("tx buff", e => e.TxBuffer.IsBuffering.ToYNString()),
                    new ColumnDefinition<RenraTroDevice>("err", GetMonitoringError),
                    new ColumnDefinition<RenraTroDevice>("context", e => e.Context)
                }
            );
        /// <summary>
        /// Validity reads "&lt;pending&gt;" while validation is running, so a half-finished IsValid
        /// is never shown; otherwise IsValid is formatted with ToYNString.
        /// </summary>
        private static object FormatValidity(IValidatesState state)
        {
            if (state.ValidationInProgress == false)
            {
                return state.IsValid.ToYNString();
            }
            return "<pending>";
        }

        private static object FormatComposition(RenraTroDevice device)
        {
            object versionText;
            var version = device.ComponentLookup.ValidatedDeviceContractVersion;
            // The cast to object gives both branches of the conditional one type, and a null
            // version shows as "n/a".
            versionText = (version != null) ? ((object)version) : "n/a";
            // The cell holds the IsComposed flag and then the version separated by a space, or the
            // flag followed by "n/a" when no validated version exists.
            return String.Format("{0} {1}", device.ComponentLookup.IsComposed.ToYNString(), versionText);
        }

        /// <summary>
        /// A null return leaves the cell empty, so only results other than None appear in the
        /// err column.
        /// </summary>
        private static object GetMonitoringError(RenraTroDevice device)
        {
            Result error;
            error = device.LastMonitoringError;
            // The cast to object lets the null branch and the Result branch share one type.
            return (error == Result.None) ? (null) : ((object)error);
        }
        #endregion

        #region methods

        /// <summary>
        /// The devices sequence is only enumerated inside Tabulate, and verbose is passed through
        /// unchanged.
        /// </summary>
        public static void Print(IEnumerable<RenraTroDevice> devices, bool verbose = false)
        {
            Console.WriteLine(deviceTable.Tabulate(devices, verbose));
        }
        #endregion
    }
}
