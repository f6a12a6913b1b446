/*
 * Builds, for the tablet, the radio-style selection functions that page through effects racks and
 * switch the analyser view. Only BuildSelectionFunctions does any work, and a static flag limits
 * that work to the first call in the process, whichever instance makes it. For each per-rack-slot
 * function group specifier, it creates page selectors for the graphic, MEQ, draw and parametric
 * equalisers, for multi-tap delays with more than one page, and for the analyser views. The tables
 * map bit masks or tap counts to rack types.
 */
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.AssignerConfig
{
	public partial class TabletEffectsGroupPagingFunctions : GroupBuilder
	{
		//	These patterns rely on the underlying arrays being right-aligned

		public const int NumGraphicEqPages = 3;
		/// <summary>
		/// Each of the three MEQ rack types gets this many pages.
		/// </summary>
		public const int NumMEqPages = 3;
		public const int NumDrawEqPages = 3;
		public const int NumParametricEqPages = 2;
		public const int NumMultiBandCompBands = 3;

		/// <summary>
		/// With two parametric pages the keys are 1 &lt;&lt; 2 = 4, 1 &lt;&lt; 1 = 2 and 1 &lt;&lt;
		/// 0 = 1.
		/// </summary>
		public static readonly Dictionary<int, EffectsRackType> DynamicEqTypes = new Dictionary<int, EffectsRackType>
		{
			{ 1 << NumParametricEqPages, EffectsRackType.DynamicEQ },
			{ 1 << (NumParametricEqPages - 1), EffectsRackType.DynamicEQ2},
			{ 1 << (NumParametricEqPages - 2), EffectsRackType.DynamicEQ1 }
		};

		/// <summary>
		/// The keys are 1 &lt;&lt; 3 = 8, 1 &lt;&lt; 4 = 16 and their combination 8 | 16 = 24.
		/// </summary>
		public static readonly Dictionary<int, EffectsRackType> MEqTypes = new Dictionary<int, EffectsRackType>
		{
			{ 1 << NumGraphicEqPages, EffectsRackType.MEQ8},
			{ 1 << (NumGraphicEqPages + 1), EffectsRackType.MEQ16},
			{ (1 << NumGraphicEqPages) | (1 << (NumGraphicEqPages + 1)), EffectsRackType.MEQ24},
		};

		/// <summary>
		/// The key is divided by two to get the page count, so 2, 4 and 6 give 1, 2 and 3 pages.
		/// </summary>
		public static readonly Dictionary<int, EffectsRackType> MultiTapDelayTypes = new Dictionary<int, EffectsRackType>
		{
			{ 2, EffectsRackType.Multi2TapDelay },
			{ 4, EffectsRackType.Multi4TapDelay },
			{ 6, EffectsRackType.MultiTapDelay }
		};

		/// <summary>
		/// Static, so the flag is shared across all instances. It is set before the build runs,
		/// which means a build that throws is not retried.
		/// </summary>
		private static bool s_functionsCreated = false;

		/// <summary>
		/// Nothing is built here. This class only supplies selection functions.
		/// </summary>
		protected override void BuildControlGroups()
		{
		}

		protected override void BuildFunctionGroups()
		{
		}

		protected override void BuildSelectionFunctions()
		{
			if (!s_functionsCreated)
			{
				s_functionsCreated = true;
				BuildPageSwappingSelectionFunctions();
			}
		}

		/// <summary>
		/// Creates the page and view selection functions that the tablet's effect function groups
		/// name, once for each of their groups; where a rack has page groups of its own the
		/// selection swaps them in.
		/// </summary>
		private void BuildPageSwappingSelectionFunctions()
		{
			// Pulls the function group specifiers for per-rack-slot regularity, with the other
			// filters passed as null or NotSet, and builds one full set of selectors for each
			// specifier.
			foreach (var functionSpecifier in GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot, null, null, (int)DisplayPurpose.NotSet, null))
			{
				var regularity = functionSpecifier.Regularity;
				var regular = functionSpecifier.Regular;
				var inputGroupSpecs = new[] { functionSpecifier };

				// The equaliser pages have no page groups on the tablet: the selection only
				// lights the chosen page, which the view shows.
				var pages = new List<RadioGroupSelectionFunctions.FunctionDetails>();
				for (var i = 0; i < NumGraphicEqPages; ++i)
				{
					pages.Add(new RadioGroupSelectionFunctions.FunctionDetails("SelectSSFxGraphicEQPage" + (i + 1), new[] { "GEQ" + (i + 1) }, new string[0]));
				}
				// The instance is not stored anywhere. Constructing it is the only use made of it
				// here.
				new RadioGroupSelectionFunctions(regularity, regular, 0, new string[0], new string[0], inputGroupSpecs, pages.ToArray(), LedColourType.Magenta);

				foreach (var mEqType in MEqTypes.Values)
				{
					pages = new List<RadioGroupSelectionFunctions.FunctionDetails>();
					for (var i = 0; i < NumMEqPages; ++i)
					{
						// Names are built from the enum member's text, for example
						// SelectSSFxMEQ8Page1 with the label MEQ1. Three types with three pages
						// each give nine functions per specifier.
						pages.Add(new RadioGroupSelectionFunctions.FunctionDetails("SelectSSFx" + mEqType + "Page" + (i + 1), new[] { "MEQ" + (i + 1) }, new string[0]));
					}
					new RadioGroupSelectionFunctions(regularity, regular, 0, new string[0], new string[0], inputGroupSpecs, pages.ToArray(), LedColourType.Magenta);
				}

				pages = new List<RadioGroupSelectionFunctions.FunctionDetails>();
				for (var i = 0; i < NumDrawEqPages; ++i)
				{
					pages.Add(new RadioGroupSelectionFunctions.FunctionDetails("SelectSSFxDrawEQPage" + (i + 1), new[] { "CEQ" + (i + 1) }, new string[0]));
				}
				new RadioGroupSelectionFunctions(regularity, regular, 0, new string[0], new string[0], inputGroupSpecs, pages.ToArray(), LedColourType.Magenta);

				// Two taps to a page; a single page has no selection.
				foreach (var multiTapDelayType in MultiTapDelayTypes)
				{
					// Integer division: Multi2TapDelay gives 1 page and is skipped, while
					// Multi4TapDelay gives 2 pages, labelled Tap 1-2 and Tap 3-4.
					var numPages = multiTapDelayType.Key / 2;
					var baseName = multiTapDelayType.Value.ToString();
					if (numPages > 1)
					{
						pages = new List<RadioGroupSelectionFunctions.FunctionDetails>();
						for (var i = 0; i < numPages; ++i)
						{
							pages.Add(new RadioGroupSelectionFunctions.FunctionDetails(
								"SelectSSFx" + baseName + ".Page" + (i + 1), new[] { "Tap " + (i * 2 + 1) + "-" + (i * 2 + 2) },
								"Fx" + baseName + "Functions.Page" + (i + 1)));
						}
						// For a 4-tap delay this pages through the groups
						// FxMulti4TapDelayFunctions.Page1 and Page2 under
						// FxMulti4TapDelayFunctions, lit in cyan rather than magenta.
						new RadioGroupSelectionFunctions(regularity, regular, 0, "Fx" + baseName + "Functions", "PageFunctions", inputGroupSpecs, pages.ToArray(), LedColourType.Cyan);
					}
				}

				pages = new List<RadioGroupSelectionFunctions.FunctionDetails>();
				for (var i = 0; i < NumParametricEqPages; ++i)
				{
					// Each page holds four bands, so the two pages are labelled Bands 1-4 and
					// Bands 5-8 and swap in FxParametricEQFunctions.Page1 and Page2.
					pages.Add(new RadioGroupSelectionFunctions.FunctionDetails(
						"SelectSSFxParametricEQ.Page" + (i + 1), new[] { "Bands " + (i * 4 + 1) + "-" + (i * 4 + 4) },
						"FxParametricEQFunctions.Page" + (i + 1)));
				}
				new RadioGroupSelectionFunctions(regularity, regular, 0, "FxParametricEQFunctions", "PageFunctions", inputGroupSpecs, pages.ToArray(), LedColourType.Magenta);

				// The analyser's alternative view; switching it off selects the main view.
				new RadioGroupSelectionFunctions(regularity, regular, 0, new string[0], new string[0], inputGroupSpecs,
					new[]
					{
						new RadioGroupSelectionFunctions.FunctionDetails("TfAnalyser.SelectMainView", new[] { "Main", "Main View" }, new string[0], selectOnSwitchOff: true),
						new RadioGroupSelectionFunctions.FunctionDetails("TfAnalyser.SelectAltView", new[] { "Alt", "Alt View" }, new string[0])
					},
					LedColourType.Red);
			}
		}
	}
}
