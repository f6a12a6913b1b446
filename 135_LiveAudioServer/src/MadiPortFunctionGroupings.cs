/*
 * Creates one function grouping per numbered input and output domain of a MADI port driver.
 * MadiPortsController, exported as IControlsMadiPorts, hands each processed driver to
 * AddPortGroupings. That method reads the driver's regularity, function start and function count,
 * then gives AddFunctionGroupings one FunctionId factory for inputs and one for outputs.
 * AddFunctionGroupings numbers the domains from 1 in enumeration order and builds a
 * DialogLoaderRegistryTree for each, with the number as its text and the domain as TestLine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.DomainsWrapper;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    internal static class MadiPortFunctionGroupings
    {
        public static void AddPortGroupings (MainDspCorePrimaryMadiPortDriver portDriver)
        {
            AssignerRegularity regularity;
            int functionStart;
            int functionCount;
            // A null driver adds no groupings.
            if (portDriver == null)
                return;
            // Gets the audio function start number and number of functions per input/output.
            portDriver.GetAssignerFunctionArguments (out regularity, out functionStart,
                out functionCount);
            // Add input and output domains.
            AddFunctionGroupings (portDriver.MadiPortNetDomains.NumberedInputDomains,
                number => new FunctionId ("Input Name " + number, regularity, functionStart, functionCount));
            // Outputs are numbered from 1 again, independently of inputs, so Input Name 1 and
            // Output Name 1 can both exist.
            AddFunctionGroupings (portDriver.MadiPortNetDomains.NumberedOutputDomains,
                number => new FunctionId ("Output Name " + number, regularity, functionStart, functionCount));
        }

        private static void AddFunctionGroupings (IEnumerable<Domain> domains, Func<int, FunctionId> createFunctionId)
        {
            IEnumerable<Domain> inputDomains = domains;
            // index + 1 makes numbers one-based: the third domain gets number 3, the text "3" and
            // the name suffix 3.
            foreach (
                var pair in
                    inputDomains.Select (
                        (d, index) => new DockingPaneSetRegistryTree<Domain, int> (d, index + 1))
            )
            {
                FunctionId functionId = createFunctionId (pair.number);
                var grouping = new DialogLoaderRegistryTree (functionId,
                    pair.number.ToString (CultureInfo.InvariantCulture));
                grouping.TestLine = pair.domain;
                // Groupings whose regularity is either MADI port are marked as not deployable.
                grouping.DeployFile = functionId.IsDeployable();
            }
        }

        /// <summary>
        /// Private extension usable only inside this class; every regularity except the two MADI
        /// port ones counts as deployable.
        /// </summary>
        private static bool IsDeployable (this FunctionId functionId)
        {
            switch (functionId.Regularity)
            {
                case AssignerRegularity.PrimaryMadiPort:
                case AssignerRegularity.SecondaryMadiPort:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// With no PartCreationPolicy attribute, MEF applies its default Any policy to this export.
        /// </summary>
        [Export (typeof (IControlsMadiPorts))]
        private class MadiPortsController : IControlsMadiPorts
        {
            public MadiPortsController()
            {
            }

            void IControlsMadiPorts.ProcessPort (MainDspCorePrimaryMadiPortDriver portDriver)
            {
                MadiPortFunctionGroupings.AddPortGroupings (portDriver);
            }
        }
    }
}
