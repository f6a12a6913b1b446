/*
 * Holds optional filter criteria (group names, addressing scope, layers, tags and carried signals)
 * together with a fixed IoStyle. It offers one predicate per criterion for testing a candidate. An
 * unset criterion generally lets every candidate pass. The layer test has no such shortcut and
 * always defers to HasBitFlag.
 */
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System;
using System.Linq;

namespace RoutingEngine.ClientServices
{
	public class AssemblyRegistryTree : OutlineContextStubLoader
	{
		private readonly IoStyle ioStyle;
		private string[] groupNames;
		private AddressingScope addressingScope;
		private Signals carriedSignals;
		private Layers layerFilter;
		private string[] tagFilters;

		public AssemblyRegistryTree(IoStyle style)
		{
			ioStyle = style;
		}

		public string[] GroupNames
		{
			get
			{
				return groupNames;
			}
			set
			{
				groupNames = value;
			}
		}

		public AddressingScope AddressingScope
		{
			get
			{
				return addressingScope;
			}
			set
			{
				addressingScope = value;
			}
		}

		public IoStyle DisconnectGroupAndTestStream
		{
			get
			{
				return ioStyle;
			}
		}

		public Signals CarriedSignals
		{
			get
			{
				return carriedSignals;
			}
			set
			{
				carriedSignals = value;
			}
		}

		public Layers LayerFilter
		{
			get
			{
				return layerFilter;
			}
			set
			{
				layerFilter = value;
			}
		}

		public string[] TagFilters
		{
			get
			{
				return tagFilters;
			}
			set
			{
				tagFilters = value;
			}
		}

		public Boolean TestMenuAndTestStream(IGroupable groupable)
		{
			// A null or empty group list means there is no group restriction, so every groupable
			// matches.
			if(GroupNames == null || GroupNames.Length == 0)
			{
				return true;
			}

			return GroupNames.Contains(groupable.GroupingID.GroupName);
		}

		public Boolean ReplaceToolbarAndTestStream(IAddressed addressed)
		{
			return AddressingScope == null
				|| AddressingScope.AddressIsInScope(addressed);
		}

		public Boolean CheckDeploymentAndTestStream(NetEntity entity)
		{
			// The result depends only on HasBitFlag with the current LayerFilter, even when the
			// filter still holds its default value.
			return LayersExtensions.HasBitFlag(entity.Layers, LayerFilter);
		}

		public Boolean BatchBuildTemplateAndTestStream(NetEntity entity)
		{
			// With null tags, every entity passes; otherwise the entity must satisfy HasTags for
			// the whole array.
			return TagFilters == null
				|| entity.HasTags(TagFilters);
		}

		public Boolean AttachComponentAndTestStream(ICarriesSignals carrier)
		{
			// A null carrier passes, and so does a default signal filter, so the flag test runs
			// only when both are set.
			if(carrier == null)
			{
				return true;
			}

			var signals = CarriedSignals;
			if(signals == default(Signals))
			{
				return true;
			}

			return carrier.CarriedSignals.HasBitFlag(signals);
		}
	}
}
