/*
 * Registers a numbered name function for every input and output domain of a port driver passed in
 * through the exported control class. Regularity and the two arguments come from the driver and
 * are shared by every name id. Input domains are handled first, then output domains, each numbered
 * from 1. A second class turns input source parameter ids into names and builds the shared set of
 * name stems from the ids' display attributes.
 */
using System;
using System.Linq;
using PRIRORA.BulkIO.GenericControl;

namespace LiveAudioServer
{
    internal static class PackageManagerDirectoryManager
    {
        public static void AttachComponent(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver portDriver)
        {
            var domainNameIdBuilder =
                new DomainNameIdBuilder();

            // A null driver registers nothing.
            if (portDriver == null)
            {
                return;
            }

            // Out arguments cannot target properties, which is why the builder exposes these as
            // public fields.
            portDriver.GetAssignerFunctionArguments(out domainNameIdBuilder.regularity,
                out domainNameIdBuilder.firstArgument,
                out domainNameIdBuilder.secondArgument);

            RegisterDomainNameFunctions(portDriver.MadiPortNetDomains.NumberedInputDomains,
                domainNameIdBuilder.BuildInputNameId);

            RegisterDomainNameFunctions(portDriver.MadiPortNetDomains.NumberedOutputDomains,
                domainNameIdBuilder.BuildOutputNameId);
        }

        private static void RegisterDomainNameFunctions(
            System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Domains.Domain> domains,
            Func<int, PRIRORA.NetworkTypes.FunctionId> buildFunctionId)
        {
            // Select's index starts at 0, so the first domain gets number 1 and the id "Input Name
            // 1", with display text "1" formatted using InvariantCulture.
            foreach (var directorySite in domains.Select(
                (o, n) => new VectorSiteDirectoryManager<PRIRORA.SolraLor.Domains.Domain, int>(o, n + 1)))
            {
                var domainNameId = buildFunctionId(directorySite.number);
                // The function is assigned to a discard, so this loop keeps no reference to it.
                var _ =
                    new PRIRORA.SolraLor.GenericControl.DomainNameFunction(domainNameId,
                        directorySite.number
                            .ToString(
                                System.Globalization.CultureInfo.InvariantCulture))
                    {
                        Domain = directorySite.domain,
                        IsUserConfigurable = !domainNameId.IsNonUserConfigurable()
                    };
            }
        }

        private static bool IsNonUserConfigurable(this PRIRORA.NetworkTypes.FunctionId functionId) =>
            functionId.Regularity == PRIRORA.NetworkTypes.AssignerRegularity.PerRegular
            || functionId.Regularity ==
            PRIRORA.NetworkTypes.AssignerRegularity.InfrequentActionConclusive;

        /// <summary>
        /// Composition calls ProcessPort for each port driver, and the call is forwarded unchanged
        /// to AttachComponent.
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(
            PRIRORA.BulkIO.GenericControl.IControlsMadiPorts))]
        private class MadiPortsControl : PRIRORA.BulkIO.GenericControl.IControlsMadiPorts
        {
            void PRIRORA.BulkIO.GenericControl.IControlsMadiPorts.ProcessPort(
                PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver portDriver)
            {
                PackageManagerDirectoryManager.AttachComponent(portDriver);
            }
        }

        /// <summary>
        /// Holds the driver's arguments so one builder can produce both input and output ids with
        /// the same regularity.
        /// </summary>
        private sealed class DomainNameIdBuilder
        {
            public PRIRORA.NetworkTypes.AssignerRegularity regularity;
            public int firstArgument;
            public int secondArgument;

            internal PRIRORA.NetworkTypes.FunctionId BuildInputNameId(int number) => new PRIRORA.NetworkTypes.FunctionId(
                "Input Name " + number, this.regularity, this.firstArgument, this.secondArgument);

            internal PRIRORA.NetworkTypes.FunctionId BuildOutputNameId(int number) =>
                new PRIRORA.NetworkTypes.FunctionId(
                    "Output Name " + number, this.regularity, this.firstArgument,
                    this.secondArgument);
        }
    }

    internal static class ClientDirectoryManager
    {
        public static string ConnectToolbox(this IO.InputSourceControlParameterId parameterId) =>
            parameterId.ToString();

        /// <summary>
        /// Built once, when the type initialises, from the DisplayAsAttribute values that
        /// GetFromEnumEntries returns for the enum's entries.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<IO.InputSourceControlParameterId,
            PRIRORA.NetworkTypes.DisplayAs> displayAsByParameterId =
            PRIRORA.UtilsLib.AttributeHelpers
                .GetFromEnumEntries<
                    IO.InputSourceControlParameterId,
                    PRIRORA.SolraLor.GenericControl.Annotations.DisplayAsAttribute>()
                .ToDictionary(k => k.Key, v => v.Value.DisplayAs);

        /// <summary>
        /// Only ids present in that dictionary contribute stems, each stem being the id's enum
        /// name.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> functionNameStems =
            new System.Collections.Generic.HashSet<string>(
                displayAsByParameterId.Keys.Select(o => o.ConnectToolbox()));

        public static System.Collections.Generic.HashSet<string> SortStore =>
            ClientDirectoryManager.functionNameStems;
    }
}
