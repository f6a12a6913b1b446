/*
 * Creates a name function for each numbered input and output domain of a MADI port driver. This
 * happens either directly through TogglePlugin or through FormDesignerSymbolSite, whose
 * IControlsMadiPorts callback forwards there. The driver's assigner arguments are read once and
 * shared by every function id built for that driver. AddDomainNameFunctions numbers the domains
 * and marks each function user-configurable unless its regularity is one of two port-name input
 * ranges.
 */
namespace LiveAudioServer
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.GenericControl;
	using PRIRORA.NetworkTypes;

	internal static class BuilderInfoSymbolSite
	{
		public class FormDesignerSymbolSite : IControlsMadiPorts
		{
			void IControlsMadiPorts.ProcessPort(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver portDriver)
			{
				TogglePlugin(portDriver);
			}
		}

		public static void TogglePlugin(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver portDriver)
		{
			// A null driver adds nothing.
			if (portDriver == null)
			{
				return;
			}

			// Both lambdas capture these out values, so input and output functions carry the same
			// regularity, index and subIndex.
			portDriver.GetAssignerFunctionArguments(out AssignerRegularity regularity, out int index, out int subIndex);
			AddDomainNameFunctions(portDriver.MadiPortNetDomains.NumberedInputDomains, (int number) =>
			{
				return new FunctionId("Input Name " + number.ToString(),
									regularity, index, subIndex);
			});
			AddDomainNameFunctions(portDriver.MadiPortNetDomains.NumberedOutputDomains, (int number) =>
			{
				return new FunctionId("Output Name " + number.ToString(),
									regularity, index, subIndex);
			});
		}

		private static void AddDomainNameFunctions(IEnumerable<Domain> domains, Func<int, FunctionId> createFunctionId)
		{
			// Numbering is 1-based and follows enumeration order: the third domain gets number 3,
			// so its id is "Input Name 3" or "Output Name 3" and its name is "3".
			var processedDomains = domains.Select((Domain domain, int position) => new {
				number = position + 1,
				domain = domain
			});

			foreach (var entry in processedDomains)
			{
				FunctionId argsFunctionId = createFunctionId(entry.number);
				var nameFunction = new DomainNameFunction(argsFunctionId, entry.number.ToString(CultureInfo.InvariantCulture))
				{
					Domain = entry.domain,
					IsUserConfigurable = argsFunctionId.IsConfigurable(),
				};
			}
		}

		/// <summary>
		/// Only MasterPortNameInputsRange and SlavePortNameInputsRange return false; any other
		/// regularity counts as configurable.
		/// </summary>
		private static bool IsConfigurable(this FunctionId functionId)
		{
			switch (functionId.Regularity)
			{
				case AssignerRegularity.MasterPortNameInputsRange:
				case AssignerRegularity.SlavePortNameInputsRange:
					return false;
				default:
					return true;
			}
		}
	}
}
