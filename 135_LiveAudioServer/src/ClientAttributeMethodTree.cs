/*
 * Turns a MADI port driver into numbered domain-name functions. MadiPortController is exported for
 * IControlsMadiPorts and hands each processed driver to PublishLine. PublishLine copies the
 * driver's assigner arguments into a FunctionIdFactory, then creates one DomainNameFunction per
 * numbered input domain and one per numbered output domain. Every id built for one driver shares
 * the same regularity and indices and differs only in its "Input Name n" or "Output Name n" text.
 * Functions on either Dante-to-Dante MADI port regularity are marked not user configurable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
namespace LiveAudioServer
{
	internal static class ClientAttributeMethodTree
	{
		public static void PublishLine(MainDspCorePrimaryMadiPortDriver portDriver)
        {
            var factory = new FunctionIdFactory();
            if(portDriver == null)
            {
                return;
            }
			// The factory fields must be filled before the loops below, because the
			// CreateInputFunctionId and CreateOutputFunctionId delegates read them each time they
			// are called.
			portDriver.GetAssignerFunctionArguments(out factory.regularity,
											out factory.primaryIndex,
											out factory.secondaryIndex);
            CreateDomainNameFunctions(portDriver.MadiPortNetDomains.NumberedInputDomains, factory.CreateInputFunctionId);
            CreateDomainNameFunctions(portDriver.MadiPortNetDomains.NumberedOutputDomains, factory.CreateOutputFunctionId);
        }
        private static void CreateDomainNameFunctions(IEnumerable<Domain> domains, Func<int, FunctionId> createFunctionId)
        {
            // Numbers count from 1 by position: the third domain gets number 3, the id text "Input
            // Name 3" and the function name "3".
            foreach(var numberedDomain in domains.Select((domain, index) =>
                                                                         new ProjectCollectionMethodTree<Domain, int>(domain,
                                                                                           index + 1)))
            {
                var functionId = createFunctionId(numberedDomain.number);
                var function = new DomainNameFunction(functionId,
                                                               numberedDomain.number.ToString(CultureInfo.InvariantCulture));
                function.Domain = numberedDomain.domain;
                function.IsUserConfigurable = functionId.AllowsUserConfiguration();
            }
        }
		/// <summary>
		/// Check if the function is a dante channel or not
		/// </summary>
		private static bool AllowsUserConfiguration(this FunctionId functionId)
		{
			var regularity = functionId.Regularity;
			return regularity != AssignerRegularity.DanteMadiPortToDanteMadiPortOutput &&
				   regularity != AssignerRegularity.DanteMadiPortToDanteMadiPortInput;
		}
		[Export(typeof(IControlsMadiPorts))]
		private class MadiPortController :
			IControlsMadiPorts
		{
			public MadiPortController() { }
			void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver portDriver)
			{
				PublishLine(portDriver);
			}
		}
        private sealed class FunctionIdFactory
        {
            public AssignerRegularity regularity;
            public int primaryIndex;
            public int secondaryIndex;
            internal FunctionId CreateInputFunctionId(int number)
            {
                return new FunctionId("Input Name " + number, regularity, primaryIndex, secondaryIndex);
            }

            internal FunctionId CreateOutputFunctionId(int number)
            {
                return new FunctionId("Output Name " + number, regularity, primaryIndex, secondaryIndex);
            }
        }
    }
}
