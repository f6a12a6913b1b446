/*
 * Holds two fixed static lists, StoreCodes of AssignerRegularity values and RowCategories of
 * AutoSection values, each built once by a collection initializer during the type's static
 * initialization. Entries keep the order in which they are written, so code that indexes into
 * either list depends on that order, and a Contains lookup scans the list from the start.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
	/// <summary>
	/// Both fields are static, so every caller reads the same two list instances. Their contents
	/// are fixed only by the initializers shown, since List itself still exposes methods that
	/// change it.
	/// </summary>
	internal class StoreRecallCodes
	{
		/// <summary>
		/// The codes that are used for the store values.
		/// </summary>
		public static readonly List<AssignerRegularity> StoreCodes = new List<AssignerRegularity>()
		{
			AssignerRegularity.DanteRxSummingChannelInput_falsePositive,
			AssignerRegularity.DanteRxSummingChannelInput_falseNegative,
			AssignerRegularity.DanteRxSummingChannelInput_TruePositive,
			AssignerRegularity.DanteRxSummingChannelInput_trueNegative,
			AssignerRegularity.DanteRxSummingChannelInput_falsePositive_2,
			AssignerRegularity.DanteRxSummingChannelInput_falseNegative_2,
			AssignerRegularity.DanteRxSummingChannelInput_TruePositive_2,
			AssignerRegularity.DanteRxSummingChannelInput_trueNegative_2,
			AssignerRegularity.DanteRxSummingChannelInput_24BitOverride,
			AssignerRegularity.DanteRxSummingChannelInput_24BitOverride_2,
			AssignerRegularity.DanteRxSummingChannelInput_24BitOverride_3,
			AssignerRegularity.DanteRxSummingChannelInput_24BitOverride_4,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_2,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_2,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_3,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_3,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_4,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_4,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_5,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_5,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_6,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_6,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_7,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_7,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_8,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_8,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_9,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_9,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_10,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_10,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_11,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_11,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_12,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_12,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_13,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_13,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_14,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_14,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_15,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_15,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_16,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_16,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_17,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_17,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_18,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_18,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_19,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_19,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_20,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_20,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_21,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_21,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_22,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_22,
			AssignerRegularity.DanteRxMeteringChannelAssignment_TruePositive_23,
			AssignerRegularity.DanteRxMeteringChannelAssignment_trueNegative_23,
			AssignerRegularity.DanteRxInputChannel_PopThreshold,
			AssignerRegularity.DanteRxInputChannel_ClipThreshold,
			AssignerRegularity.DanteRxInputChannel_MinGain
		};

		/// <summary>
		/// The category IDs that are used for the rows.
		/// </summary>
		public static readonly List<AutoSection> RowCategories = new List<AutoSection>()
		{
			AutoSection.DanteRxSummingChannelInput,
			AutoSection.DanteRxSummingChannelInput_falsePositive,
			AutoSection.DanteRxSummingChannelInput_Gains,
			AutoSection.DanteRxMeteringChannelAssignment,
			AutoSection.DanteRxMeteringChannelAssignment_falseNegative,
			AutoSection.DanteRxMeteringChannelAssignment_falsePositive,
			AutoSection.DanteRxMeteringChannelAssignment_falsePositive_2,
			AutoSection.DanteRxMeteringChannelAssignment_Indexes,
			AutoSection.DanteRxMeteringChannelAssignment_Indexes_2,
			AutoSection.DanteRxMeteringChannelAssignment_falseNegative_2,
			AutoSection.DanteRxMeteringChannelAssignment_falseNegative_3,
			AutoSection.DanteRxMeteringChannelAssignment_falsePositive_3,
			AutoSection.DanteRxMeteringChannelAssignment_falsePositive_4,
			AutoSection.DanteRxInputChannelGains,
			AutoSection.DanteRxInputChannelGains_falsePositive,
			AutoSection.DanteRxInputChannel,
			AutoSection.DanteRxInputChannel_falseNegative,
			AutoSection.DanteRxInputChannel_falsePositive,
			AutoSection.DanteRxInputChannel_2,
			AutoSection.DanteRxInputChannel_falseNegative_2,
			AutoSection.DanteRxInputChannel_falsePositive_2,
			AutoSection.DanteRxInputChannel_falsePositive_3,
			AutoSection.DanteRxInputChannel_falsePositive_4,
			AutoSection.DanteRxTrimRenderer,
			AutoSection.DanteRxTrimRenderer_falseNegative,
			AutoSection.DanteRxInput,
			AutoSection.DanteRxInput_falsePositive,
			AutoSection.DanteRxInput_Index,
			AutoSection.DanteRxInput_Index_falseNegative,
			AutoSection.DanteRxInputChannel_Redutron,
			AutoSection.DanteRxInputChannel_Redutron_falseNegative,
			AutoSection.DanteRxInputChannel_Tickerism_trueNegative,
			AutoSection.DanteRxInputChannel_Tickerism_falseNegative,
			AutoSection.DanteRxInputChannelNames,
			AutoSection.DanteRxInputChannelNames_falseNegative,
			AutoSection.DanteRxInputChannelNames_falsePositive,
			AutoSection.DanteRxInputChannelNames_falsePositive_2,
			AutoSection.DanteRxInputChannelNames_falsePositive_3,
			AutoSection.DanteRxInputChannelNames_falsePositive_4,
			AutoSection.DanteRxInputChannelNames_falsePositive_5,
			AutoSection.DanteRxInputChannelNames_falsePositive_6,
			AutoSection.DanteRxInputChannelNames_falsePositive_7,
			AutoSection.DanteRxInputChannelNames_falsePositive_8,
			AutoSection.DanteRxInputChannelNames_falsePositive_9,
			AutoSection.DanteRxInputChannelNames_falsePositive_10,
			AutoSection.DanteRxInputChannelNames_falsePositive_11
		};
	}
}
