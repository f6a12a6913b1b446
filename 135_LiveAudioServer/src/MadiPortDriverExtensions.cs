/*
 * Creates a DomainNameFunction for each numbered input and output domain of a MADI port driver.
 * Each function id is built from the driver's assigner regularity, range index and instance, with
 * names such as "Input Name 1" or "Output Name 3". MadiPortController offers the same step through
 * IControlsMadiPorts. The created functions are not kept here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    internal static class MadiPortDriverExtensions
    {
        public static void InitialiseBulkIOComponents(this MainDspCorePrimaryMadiPortDriver madiPortDriver)
        {
            // A null driver is ignored rather than rejected.
            if (madiPortDriver == null)
                return;

            AssignerRegularity regularity;
            int rangeIndex;
            int instance;
            madiPortDriver.GetAssignerFunctionArguments(out regularity, out rangeIndex, out instance);

            CreateDomainNameFunctions(madiPortDriver.MadiPortNetDomains.NumberedInputDomains, number => new FunctionId("Input Name " + number, regularity, rangeIndex, instance));
            CreateDomainNameFunctions(madiPortDriver.MadiPortNetDomains.NumberedOutputDomains, number => new FunctionId("Output Name " + number, regularity, rangeIndex, instance));
        }

        private static void CreateDomainNameFunctions(IEnumerable<Domain> domains, Func<int, FunctionId> functionIdFactory)
        {
            // Numbers are one-based and follow enumeration order, so the first output domain gets
            // "Output Name 1" and display text "1", formatted with the invariant culture.
            foreach (var numberedDomain in domains.Select((domain, index) => new { domain, number = index + 1 }))
            {
                FunctionId functionIid = functionIdFactory(numberedDomain.number);
                new DomainNameFunction(functionIid, numberedDomain.number.ToString(CultureInfo.InvariantCulture))
                {
                    Domain = numberedDomain.domain,
                    IsUserConfigurable = functionIid.ShouldSupportStateCounter()
                };
            }
        }

        /// <summary>
        /// User configuration is refused for the MadiPort and BlacklightPort regularities and
        /// allowed for every other value; all functions from one driver share that driver's
        /// regularity, so they all get the same answer.
        /// </summary>
        private static bool ShouldSupportStateCounter(this FunctionId iid)
        {
            switch (iid.Regularity)
            {
                case AssignerRegularity.MadiPort:
                case AssignerRegularity.BlacklightPort:
                    return false;
                default:
                    return true;
            }
        }

        public class MadiPortController : IControlsMadiPorts
        {
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver madiPortDriver)
            {
                madiPortDriver.InitialiseBulkIOComponents();
            }
        }
    }
}
