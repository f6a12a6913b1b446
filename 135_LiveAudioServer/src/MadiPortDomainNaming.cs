/*
 * Creates a domain name function for every numbered input and output domain of a main DSP core
 * primary Madi port, numbering domains from 1 in enumeration order. The nested MadiPortDomainNamer
 * is exported through MEF as an IControlsMadiPorts handler and forwards each port to NameDomains.
 * NameDomains reads the port's assigner arguments and builds the function IDs that
 * NameNumberedDomains attaches.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Names the numbered input and output domains of Madi ports.
    /// </summary>
    internal static class MadiPortDomainNaming
    {
        /// <summary>
        /// A null port is ignored. Inputs and outputs share the same assigner arguments and differ
        /// only in their prefix; for example, the third input domain gets the ID "Input Name 3".
        /// </summary>
        public static void NameDomains(MainDspCorePrimaryMadiPortDriver portDriver)
        {
            if (portDriver == null)
            {
                return;
            }

            var assigner = default(AssignerRegularity);
            var firstAssignerArgument = default(int);
            var secondAssignerArgument = default(int);
            portDriver.GetAssignerFunctionArguments(out assigner, out firstAssignerArgument, out secondAssignerArgument);
            NameNumberedDomains(portDriver.MadiPortNetDomains.NumberedInputDomains, (number) => new FunctionId("Input Name " + number, assigner, firstAssignerArgument, secondAssignerArgument));
            NameNumberedDomains(portDriver.MadiPortNetDomains.NumberedOutputDomains, (number) => new FunctionId("Output Name " + number, assigner, firstAssignerArgument, secondAssignerArgument));
        }

        private static void NameNumberedDomains(IEnumerable<Domain> domains, Func<int, FunctionId> createFunctionId)
        {
            // Each domain is paired with its position plus one, so the first domain is number 1.
            foreach (TeltanexSiteConditionSet<Domain, int> numberedDomain in domains.Select((domain, domainIndex) => new TeltanexSiteConditionSet<Domain, int>(domain, domainIndex + 1)))
            {
                FunctionId functionId = createFunctionId(numberedDomain.number);
                // The default name text is the number written with the invariant culture, for
                // example "3".
                DomainNameFunction domainNameFunction = new DomainNameFunction(functionId, numberedDomain.number.ToString(CultureInfo.InvariantCulture));
                domainNameFunction.Domain = numberedDomain.domain;
                // Names under the two assigners listed in IsUserChangable are marked as not
                // user-configurable; names under every other assigner are configurable.
                domainNameFunction.IsUserConfigurable = IsUserChangable(functionId);
            }
        }

        private static bool IsUserChangable(this FunctionId functionId)
        {
            switch (functionId.Regularity)
            {
                case AssignerRegularity.Digital48VIncomingAu7ChannelCountAssigner:
                case AssignerRegularity.IncomingDante64ChannelMadiInterfaceIndexAssigner:
                    return false;
                default:
                    return true;
            }
        }

        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortDomainNamer : IControlsMadiPorts
        {
            void IControlsMadiPorts.ProcessPort(
                MainDspCorePrimaryMadiPortDriver portDriver)
            {
                MadiPortDomainNaming.NameDomains(portDriver);
            }
        }
    }
}
