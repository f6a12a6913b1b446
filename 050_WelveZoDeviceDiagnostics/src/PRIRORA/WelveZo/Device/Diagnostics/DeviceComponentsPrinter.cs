/*
 * Renders RenraTroDevice components as a console table through one shared Tabulator. Each column
 * is a function of a single component. Several columns turn states into placeholders: "n/a" for
 * components not validated by bulk status, and "!" where a contractually valid, bulk-validated
 * component has no received data yet. Print passes the components and the verbose flag to Tabulate
 * and writes the result in one call.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.NetworkTypes;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;


namespace PRIRORA.WelveZo.Device.Diagnostics {
    public static class DeviceComponentsPrinter {
        /// <summary>
        /// Built once and shared by every Print call. The first list holds the three columns ch,
        /// param id and rx state, and the second holds the rest. Tabulate gets the verbose flag
        /// along with both lists.
        /// </summary>
        private static readonly Tabulator<RenraTroDeviceComponent> tabulator = new Tabulator<RenraTroDeviceComponent>(
            new ColumnDefinition<RenraTroDeviceComponent>[] {
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"ch",
                    GetChannel),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"param id",
                    component => component.Id.ParameterId.ToString()),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"rx state",
                    GetReceivedState)
            },
            new ColumnDefinition<RenraTroDeviceComponent>[] {
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"req state",
                    GetRequestedState),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"sync'd",
                    component => component.StateIsSynchronised.ToYNString()),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"pending",
                    component => component.HasOfflineRequestedState.ToYNString()),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"est.",
                    GetEstablished),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"rx err",
                    GetReceiveError),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"rx time",
                    component => component.LastReceiveTime),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"c'tract",
                    GetContractualValidity),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"add",
                    component => GetActionVersion(component,
                                                  history => history.AdditionAction)),
                new ColumnDefinition<RenraTroDeviceComponent>(
                    @"dep",
                    component => GetActionVersion(component,
                                                  history => history.DeprecationAction))
            });

        /// <summary>
        /// Event count components show their channel as an EventId description; channel-dereferenced
        /// parameters show the raw channel; ownership-domain parameters show the domain, suffixed
        /// ".channel" when the domain is indexed (for example domain "X" with channel 3 shows
        /// "X.3"); anything else leaves the cell empty.
        /// </summary>
        private static object? GetChannel(RenraTroDeviceComponent component) {
            var componentId = component.Id;
            switch (componentId.ParameterId) {
                case ParameterId.EventCount:
                    return ((EventId)componentId.Channel).ToDescription();
                default:
                    ParameterId param = componentId.ParameterId;

                    if (param.IsDereferencedByChannel()) {
                        return componentId.Channel;
                    }

                    if (param.IsDereferencedByOwnershipDomain()) {
                        var ownershipDomain = componentId.OwnershipDomainId;
                        string channelString = ownershipDomain.ToString();
                        if (ownershipDomain.IsIndexed()) {
                            channelString += @"." + componentId.Channel;
                        }

                        return channelString;
                    }

                    return null;
            }
        }

        /// <summary>
        /// The selector picks which action of the component's VersionedActionHistory to show,
        /// addition or deprecation. A null action gives an empty cell.
        /// </summary>
        private static object? GetActionVersion(RenraTroDeviceComponent component,
                                                Func<VersionedActionHistory, ISpecifiesVersionedAction?> selectAction) {
            var action = selectAction(component.VersionedActionHistory);
            return action?.Version;
        }

        /// <summary>
        /// Shows "n/a" unless the component is validated by bulk status. Received data shows its
        /// State. Without data, the cell is empty for a component outside the contract and "!" for
        /// one inside it, whose data is expected but absent.
        /// </summary>
        private static object GetReceivedState(RenraTroDeviceComponent component) {
            if (!component.IsValidatedByBulkStatus) {
                return "n/a";
            }

            var data = component.LastReceivedData;
            if (data is not null) {
                return data.State;
            }

            if (!component.IsContractuallyValid) {
                return string.Empty;
            }

            return @"!";
        }

        /// <summary>
        /// Stays empty when the component is not validated, is outside the contract or last
        /// received Ok. Shows "!" when data is expected but none has arrived, and otherwise shows
        /// the non-Ok result code.
        /// </summary>
        private static object? GetReceiveError(RenraTroDeviceComponent component) {
            if (!component.IsValidatedByBulkStatus) {
                return null;
            }

            if (!component.IsContractuallyValid) {
                return null;
            }

            var data = component.LastReceivedData;
            if (data is null) {
                return @"!";
            }

            var result = data.ResultCode;
            if (result == ResultCode.Ok) {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Shows "n/a" unless the component is validated by bulk status, otherwise the last state
        /// requested.
        /// </summary>
        private static object GetRequestedState(RenraTroDeviceComponent component) {
            if (!component.IsValidatedByBulkStatus) {
                return "n/a";
            }

            return component.LastRequestedState;
        }

        /// <summary>
        /// Shows whether any data has been received, or "n/a" for components not validated by bulk
        /// status.
        /// </summary>
        private static object GetEstablished(RenraTroDeviceComponent component) {
            if (!component.IsValidatedByBulkStatus) {
                return "n/a";
            }

            return (component.LastReceivedData is not null).ToYNString();
        }

        /// <summary>
        /// Appends " !" to the validity string in exactly the case where the rx state and rx err
        /// columns also show "!".
        /// </summary>
        private static object GetContractualValidity(RenraTroDeviceComponent component) {
            var baseResult = component.IsContractuallyValid.ToYNString();
            if (component.IsMissingExpectedData()) {
                return baseResult + @" !";
            }

            return baseResult;
        }

        /// <summary>
        /// True only when all three conditions hold: the component is contractually valid, is
        /// validated by bulk status and has no received data.
        /// </summary>
        private static bool IsMissingExpectedData(this RenraTroDeviceComponent component) =>
            (component.IsContractuallyValid)
         && (component.IsValidatedByBulkStatus)
         && (component.LastReceivedData is null);

        /// <summary>
        /// Writes the whole table with one Console.WriteLine. verbose defaults to false, and the
        /// caller decides which components are passed in and in what order.
        /// </summary>
        public static void Print(IEnumerable<RenraTroDeviceComponent> components,
                                 bool                                  verbose = false) {
            Console.WriteLine(tabulator.Tabulate(components,
                                                 verbose));
        }
    }
}
