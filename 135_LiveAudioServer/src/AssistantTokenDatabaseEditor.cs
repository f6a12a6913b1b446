/*
 * For each MADI port handed to the MEF-exported controller, creates one DomainNameFunction per
 * numbered input domain and one per numbered output domain, numbering them from 1. The port
 * supplies an assigner regularity, index and sub-index once. A small factory holds these and
 * stamps them into every FunctionId it creates, so input and output ids differ only in their
 * "Input Name n" or "Output Name n" label. Whether a name is user-configurable depends only on
 * that shared regularity.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    static class AssistantTokenDatabaseEditor
    {
        public static void RegisterTreeNode(MainDspCorePrimaryMadiPortDriver port)
        {
            // The factory is created before the null check; a null port returns without
            // registering anything.
            var factory = new FunctionIdFactory();
            if (port == null)
                return;

            // The factory's fields are filled through out arguments here, and this must happen
            // before both registrations because CreateInputNameId and CreateOutputNameId read
            // them.
            port.GetAssignerFunctionArguments(out factory.regularity, out factory.functionIndex, out factory.functionSubIndex);
            RegisterDomainNames(port.MadiPortNetDomains.NumberedInputDomains, factory.CreateInputNameId);
            RegisterDomainNames(port.MadiPortNetDomains.NumberedOutputDomains, factory.CreateOutputNameId);
        }

        private static void RegisterDomainNames(IEnumerable<Domain> domains, Func<int, FunctionId> createFunctionId)
        {
            // Pairs each domain with its 1-based position; for example, the third domain in the
            // sequence gets number 3 and the label "3".
            foreach (var entry in domains.Select((domain, index) => new
            {
                domain,
                number = index + 1
            }))
            {
                var controlFunction = createFunctionId(entry.number);
                // The number is formatted with the invariant culture so the label does not vary
                // with locale.
                var domainNameFunction = new DomainNameFunction(controlFunction, entry.number.ToString(CultureInfo.InvariantCulture))
                {
                    Domain = entry.domain,
                    IsUserConfigurable = IsConfigurableByUser(controlFunction)
                };
            }
        }

        /// <summary>
        /// Writable and Routable regularities yield false; every other regularity value yields
        /// true.
        /// </summary>
        static bool IsConfigurableByUser(this FunctionId functionId)
        {
            var regularity = functionId.Regularity;
            switch(regularity)
            {
                case AssignerRegularity.Writable:
                    return false;
                case AssignerRegularity.Routable:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// MEF exports this under IControlsMadiPorts, so whatever imports that contract can pass
        /// each port through to RegisterTreeNode.
        /// </summary>
        [Export(typeof(IControlsMadiPorts))]
        class MadiPortNameController : IControlsMadiPorts
        {
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                RegisterTreeNode(port);
            }
        }

        /// <summary>
        /// The fields are public so RegisterTreeNode can fill them as out arguments; if they are
        /// not set first, the created ids carry default values.
        /// </summary>
        sealed class FunctionIdFactory
        {
            internal FunctionIdFactory()
            {
            }

            public AssignerRegularity regularity;
            public int functionIndex;
            public int functionSubIndex;
            internal FunctionId CreateInputNameId(int number)
            {
                return new FunctionId($"Input Name {number}", regularity, functionIndex, functionSubIndex);
            }

            internal FunctionId CreateOutputNameId(int number)
            {
                return new FunctionId($"Output Name {number}", regularity, functionIndex, functionSubIndex);
            }
        }
    }
}
