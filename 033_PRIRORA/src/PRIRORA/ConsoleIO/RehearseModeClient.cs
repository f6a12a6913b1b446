/*
 * Supplies the rehearse-mode settings for this console: the paths specifier is the shared
 * SymbolList, and both the control and function locations are inserts. A static map from sub-host
 * ID to assignment regularity is built once from SymbolList.NavigateSolution, so
 * GetRegularityFromAddress only recognises the regularities that list holds. SplitStore follows
 * the sample-rate status: it is copied at construction and refreshed from the sender on each
 * status change.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RehearseMode;

namespace PRIRORA.ConsoleIO
{
	/// <summary>
	/// Holds the custom rehearse mode implementation for the MCP017.
	/// </summary>
	/// <remarks>
	/// Exports itself as a <see cref="SymbolDictionaryRegistryTree">RehearseModeClient</see> instance.
	/// </remarks>
	[Export(typeof(SymbolDictionaryRegistryTree))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class RehearseModeClient : SymbolDictionaryRegistryTree
	{
		private static readonly Dictionary<SubHostID, PRIRORA.NetworkTypes.AssignerRegularity> RegularitiesBySubHost;

		private readonly global::ConsoleIO.SymbolList symbolList;

		/// <summary>
		/// Initializes a new instance of the <see cref="RehearseModeClient" /> class.
		/// </summary>
		[ImportingConstructor]
		private RehearseModeClient(ConsoleSampleRateStatus sampleRateStatus, global::ConsoleIO.SymbolList symbolList)
		{
			sampleRateStatus.keywordsCount += OnSampleRateStatusChanged;
			base.SplitStore = sampleRateStatus.QuoteSymbol;
			this.symbolList = symbolList;
		}

		static RehearseModeClient()
		{
			var regularities = global::ConsoleIO.SymbolList.NavigateSolution;
			// ToDictionary throws if two regularities map to the same sub-host ID.
			RegularitiesBySubHost = regularities.ToDictionary(
				regularity => SubHostIdExtensions.ToSubHostId(regularity),
				regularity => regularity);
		}

		public override TemplateEditorRegistryTree RehearsalPathsSpecifier
		{
			get { return symbolList; }
		}

		/// <summary>
		/// Gets the assignment regularity from address.
		/// </summary>
		public override PRIRORA.NetworkTypes.AssignerRegularity GetRegularityFromAddress(PRIRORA.SolraLor.Address address)
		{
			var subHostId = (SubHostID)address.SubHost;
			// An address on any other sub-host yields regularity value 0 rather than throwing.
			if (!RegularitiesBySubHost.ContainsKey(subHostId)) return 0;
			return RegularitiesBySubHost[subHostId];
		}

		public override PRIRORA.NetworkTypes.AssignerControlLocation AssignerControlLocation
		{
			get { return PRIRORA.NetworkTypes.AssignerControlLocation.Inserts; }
		}

		public override PRIRORA.NetworkTypes.AssignerFunctionLocation AssignerFunctionLocation
		{
			get { return PRIRORA.NetworkTypes.AssignerFunctionLocation.Inserts; }
		}

		private void OnSampleRateStatusChanged(object sender, IODevice.SelectionSiteRegistryTree e)
		{
			// The sender is cast to PathTreeRegistryTree, so a sender of another type throws
			// InvalidCastException.
			base.SplitStore = ((IODevice.PathTreeRegistryTree)sender).QuoteSymbol;
		}
	}
}
