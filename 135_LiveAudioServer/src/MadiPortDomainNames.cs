/*
 * Creates a named assigner function for every numbered input and output domain of a primary MADI
 * port. The exported MadiPortController forwards each port it is given to ProcessPort. ProcessPort
 * reads the port's assigner arguments into a FunctionIdBuilder. It then numbers the input domains
 * and the output domains from 1 and builds an id and a DomainNameFunction for each domain.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;

namespace LiveAudioServer
{
	internal static class MadiPortDomainNames
	{
		public static void ProcessPort(MainDspCorePrimaryMadiPortDriver port)
		{
			MadiPortDomainNames.FunctionIdBuilder functionIdBuilder = new MadiPortDomainNames.FunctionIdBuilder();
			// A null port is ignored, and the builder made above is simply dropped.
			if (port == null)
			{
				return;
			}
			port.GetAssignerFunctionArguments(out functionIdBuilder.regularity, out functionIdBuilder.firstIndex, out functionIdBuilder.secondIndex);
			MadiPortDomainNames.CreateDomainNameFunctions(port.MadiPortNetDomains.NumberedInputDomains, new Func<Int32, FunctionId>(functionIdBuilder.BuildInputNameId));
			MadiPortDomainNames.CreateDomainNameFunctions(port.MadiPortNetDomains.NumberedOutputDomains, new Func<Int32, FunctionId>(functionIdBuilder.BuildOutputNameId));
		}

		private static void CreateDomainNameFunctions(IEnumerable<Domain> domains, Func<Int32, FunctionId> buildFunctionId)
		{
			// Numbering starts at 1 for each list, so the third output domain gets number 3, the
			// id "Output Name 3" and the name "3", formatted with the invariant culture.
			foreach (ResourceEditorSerializer<Domain, Int32> numberedDomain in domains.Select((Domain domain, Int32 index) => new ResourceEditorSerializer<Domain, Int32>(domain, index + 1)))
			{
				FunctionId functionId = buildFunctionId(numberedDomain.number);
				DomainNameFunction domainNameFunction = new DomainNameFunction(functionId, numberedDomain.number.ToString(CultureInfo.InvariantCulture));
				domainNameFunction.Domain = numberedDomain.domain;
				domainNameFunction.IsUserConfigurable = functionId.IsUserConfigurable();
			}
		}

		/// <summary>
		/// False for the DomainInputName and DomainOutputName regularities and true otherwise;
		/// since every id from one port shares that port's regularity, all its functions get the
		/// same flag.
		/// </summary>
		private static Boolean IsUserConfigurable(this FunctionId functionId)
		{
			return !(new HashSet<AssignerRegularity>()
			{
				AssignerRegularity.DomainInputName,
				AssignerRegularity.DomainOutputName
			}).Contains(functionId.Regularity);
		}

		[Export(typeof(IControlsMadiPorts))]
		private class MadiPortController : IControlsMadiPorts
		{
			public MadiPortController()
			{
			}

			void PRIRORA.BulkIO.GenericControl.IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
			{
				MadiPortDomainNames.ProcessPort(port);
			}
		}

		/// <summary>
		/// Its fields are public so GetAssignerFunctionArguments can fill them as out arguments;
		/// every id built afterwards shares those three values and differs only by name.
		/// </summary>
		private sealed class FunctionIdBuilder
		{
			public AssignerRegularity regularity;

			public Int32 firstIndex;

			public Int32 secondIndex;

			public FunctionIdBuilder()
			{
			}

			internal FunctionId BuildInputNameId(Int32 number)
			{
				return new FunctionId(String.Concat("Input Name ", number), this.regularity, this.firstIndex, this.secondIndex);
			}

			internal FunctionId BuildOutputNameId(Int32 number)
			{
				return new FunctionId(String.Concat("Output Name ", number), this.regularity, this.firstIndex, this.secondIndex);
			}
		}
	}
}
