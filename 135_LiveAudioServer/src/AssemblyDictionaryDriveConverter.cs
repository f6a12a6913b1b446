/*
 * For each MADI port driver, this creates one domain-name function for every numbered input domain
 * and every numbered output domain. Each function id is built from the port's assigner arguments
 * and the domain's 1-based position. The nested IControlsMadiPorts adapter reaches OrderResource,
 * which passes each domain list to AddDomainNames. HasConfigurableRegularity decides whether users
 * may edit the resulting name.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    internal static class AssemblyDictionaryDriveConverter
    {
        public static void OrderResource(MainDspCorePrimaryMadiPortDriver port)
        {
            // A null port is skipped without any trace or error.
            if (port == null)
                return;
            AssignerRegularity regularity;
            int regular;
            int index;
            // One set of assigner arguments serves both domain lists, so the input and output ids
            // of a port differ only in their name text.
            port.GetAssignerFunctionArguments(out regularity, out regular, out index);
            AddDomainNames(port.MadiPortNetDomains.NumberedInputDomains, number => new FunctionId(@"Input Name " + number, regularity, regular, index));
            AddDomainNames(port.MadiPortNetDomains.NumberedOutputDomains, number => new FunctionId(@"Output Name " + number, regularity, regular, index));
        }

        private static void AddDomainNames(IEnumerable<Domain> domains, Func<int, FunctionId> functionIdFactory)
        {
            // Positions are shifted by one, so numbering starts at 1: the third input domain gets
            // the id text "Input Name 3" and the display text "3".
            foreach (SymbolDriveConverter<Domain, int> numberedDomain in domains.Select((domain, i) => new SymbolDriveConverter<Domain, int>(domain, i + 1)))
            {
                FunctionId functionId = functionIdFactory(numberedDomain.number);
                new DomainNameFunction(functionId, numberedDomain.number.ToString(CultureInfo.InvariantCulture))
                {
                    Domain = numberedDomain.domain,
                    IsUserConfigurable = functionId.HasConfigurableRegularity()
                };
            }
        }

        /// <summary>
        /// Names are editable for every regularity except the MADI card and Blacklight card ones,
        /// which return false.
        /// </summary>
        private static bool HasConfigurableRegularity(this FunctionId functionId)
        {
            switch (functionId.Regularity)
            {
                case AssignerRegularity.MadiCardIo:
                case AssignerRegularity.BlacklightCardIo:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Adapter that lets the shared port-controller list run OrderResource on each port it
        /// processes.
        /// </summary>
        public class DirectoryOptionsDriveConverter : IControlsMadiPorts
        {
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                AssemblyDictionaryDriveConverter.OrderResource(port);
            }
        }
    }
}
