/*
 * Builds the radio-style page, band and view selectors for every per-rack-slot effects instance.
 * For each function group specifier it fills lists of FunctionDetails (a function name, display
 * labels and target paths) and passes them to RadioGroupSelectionFunctions, and it adds one
 * LedDrivenGroupSwapper for the TfAnalyser content and one three-slot FFT analyser page selector.
 * The public dictionaries map a band, tap or channel count to its EffectsRackType, and these
 * counts decide which selector groups are built and how many pages each gets. Control and function
 * group building are empty, so all the work runs from BuildSelectionFunctions. A static flag
 * limits that work to a single run across all instances.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;

namespace PRIRORA.SmallScreen.AssignerConfig
{
	/// <summary>
	/// Implementation of <see cref="PRIRORA.AssignerGroups.GroupBuilder"/> containing functions shared between the Fx stem and console FX.
	/// </summary>
	public class EffectsGroupSharedFunctions : PRIRORA.AssignerGroups.GroupBuilder
	{
		/// <summary>
		/// Page counts for the selectors built below: each loop adds exactly this many
		/// FunctionDetails, numbered from 1 in names, labels and target paths.
		/// </summary>
		public const int NumGraphicEqPages = 3;
		public const int NumMEqPages = 3;
		public const int NumDrawEqPages = 3;
		public const int NumParametricEqPages = 2;
		/// <summary>
		/// Must not exceed the three entries of the MBTypes name array in
		/// CreatePageSelectionFunctions, because that array is indexed by the same loop counter.
		/// </summary>
		public const int NumMultiBandCompBands = 3;
		
		/// <summary>
		/// When false, the TfAnalyser view selector and its LedDrivenGroupSwapper are skipped and
		/// everything else is still built. Creation is guarded by a static flag, so only the value
		/// held by the first instance that runs creation has any effect.
		/// </summary>
		private readonly bool tfaSelectionFunctionsEnabled;
		public EffectsGroupSharedFunctions(bool createTfaSelectionFunctions = true)
		{
			tfaSelectionFunctionsEnabled = createTfaSelectionFunctions;
		}

        /// <summary>
        /// Static, so every instance shares it: the first BuildSelectionFunctions call on any
        /// instance creates the selectors, and later calls on that or any other instance do
        /// nothing. It is set before creation runs, so if creation throws, the flag stays true and
        /// creation is not attempted again.
        /// </summary>
        static bool selectionFunctionsCreated = false;

        // These dictionaries map the number of bands, taps or channels to the effects rack type
        public static readonly Dictionary<int, EffectsRackType> DynamicEqTypes = new Dictionary<int, EffectsRackType>()
        {
            {4, EffectsRackType.DynamicEQ},
            {2, EffectsRackType.DynamicEQ2},
            {1, EffectsRackType.DynamicEQ1},
        };

        /// <summary>
        /// Each key gets its own MEQ page group of NumMEqPages pages, and the key is embedded in
        /// the type name, so 16 gives "MEQ16".
        /// </summary>
        public static readonly Dictionary<int, EffectsRackType> MEqTypes = new Dictionary<int, EffectsRackType>()
        {
            {8, EffectsRackType.MEQ8},
            {16, EffectsRackType.MEQ16},
            {24, EffectsRackType.MEQ24},
        };

        /// <summary>
        /// The key is the tap count, and two taps go on each page, so the page count is key / 2.
        /// Two taps give one page and no selector, 4 give 2 pages and 6 give 3.
        /// </summary>
        public static readonly Dictionary<int, EffectsRackType> MultiTapDelayTypes = new Dictionary<int, EffectsRackType>()
        {
            {2, EffectsRackType.Multi2TapDelay},
            {4, EffectsRackType.Multi4TapDelay},
            {6, EffectsRackType.MultiTapDelay},
        };

        /// <summary>
        /// The key is the channel count, and four channels make one page. Four channels give one
        /// page and no selector, 8 give 2, 16 give 4 and 24 give 6.
        /// </summary>
        public static readonly Dictionary<int, EffectsRackType> AutoMixTypes = new Dictionary<int, EffectsRackType>()
        {
            {4, EffectsRackType.AutoGain4},
            {8, EffectsRackType.AutoGain8},
            {12, EffectsRackType.AutoGain12},
            {16, EffectsRackType.AutoGain16},
            {24, EffectsRackType.AutoGain24},
        };
        
		/// <summary>
		/// Empty: this builder adds only selection functions, no control or function groups.
		/// </summary>
		protected override void BuildControlGroups()
		{
        }

        protected override void BuildFunctionGroups()
        {
		}

		protected override void BuildSelectionFunctions()
		{
			if (selectionFunctionsCreated == false)
	        {
		        selectionFunctionsCreated = true;
				CreatePageSelectionFunctions();
            }
		}

		/// <summary>
		/// Creates the page, band and view selection functions for each Fx instance
		/// </summary>
		private void CreatePageSelectionFunctions()
		{
			// Only PerRackSlot specifiers are requested, and one full set of selectors is built
			// for each specifier returned. An empty result creates nothing.
			var fxFunctionSpecifiers = GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot);

			foreach (var functionSpecifier in fxFunctionSpecifiers)
			{
				AssignerRegularity regularity = functionSpecifier.Regularity;
				// The slot number is passed to every group, so each slot gets its own set of
				// selector instances.
				int regular = functionSpecifier.Regular;

                // Every group below takes this single-element array as its input groups, which
                // ties each selector to the current slot's function group.
                FunctionGroupSpecifier[] inputGroupSpecs = new FunctionGroupSpecifier[] {
                    functionSpecifier
                };

#region PageSelection
                var pageSelectorFxGraphicEqSelectionFuncs = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
				for (var i = 0; i < NumGraphicEqPages; ++i)
				{
					// Each page function has a 1-based suffix, a label such as "GEQ2" and a target
					// path ending in the same number, for example
					// ControlTilePathEncodersFunctions.Ins.GEQ.2.
					pageSelectorFxGraphicEqSelectionFuncs.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
						"SelectSSFxGraphicEQPage" + (i + 1), new string[] { "GEQ" + (i + 1) },
						"ControlTilePathEncodersFunctions.Ins.GEQ." + (i + 1)
						)); 
				}

				// Single-path form: the group path is the parent of every page path above, and
				// "GEQPage" is the group name.
				var pageSelectorFxGraphicEqSelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
					AssignerRegularity.PerRackSlot, regular, 0,
					"ControlTilePathEncodersFunctions.Ins.GEQ",
					"GEQPage",
					inputGroupSpecs, pageSelectorFxGraphicEqSelectionFuncs.ToArray(),
					LedColourType.Magenta
				);

                foreach (var mEqType in MEqTypes.Keys)
                {
                    // Produces names such as "MEQ24", used in both function names and paths so
                    // each MEQ variant gets separate paths. The labels "MEQ1" to "MEQ3" are the
                    // same for every variant.
                    string MEQType = "MEQ" + mEqType.ToString();

                    var pageSelectorFxMEqSelectionFuncs = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
                    for (var i = 0; i < NumMEqPages; ++i)
                    {
                        pageSelectorFxMEqSelectionFuncs.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                            "SelectSSFx" + MEQType + "Page" + (i + 1), new string[] { "MEQ" + (i + 1) },
                            "ControlTilePathEncodersFunctions.Ins." + MEQType + "." + (i + 1)
                        ));
                    }
                    // One group is built per MEQ type. All of them share the group name "MEQPage"
                    // and differ only in their path.
                    var pageSelectorFxMEqSelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                        AssignerRegularity.PerRackSlot, regular, 0,
                        "ControlTilePathEncodersFunctions.Ins." + MEQType,
                        "MEQPage",
                        inputGroupSpecs, pageSelectorFxMEqSelectionFuncs.ToArray(),
                        LedColourType.Magenta);
                }

                {
                    {
                        var pageSelectorFxDrawEqSelectionFuncs = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
                        for (int i = 0; i < NumDrawEqPages; ++i)
                        {
                            // Draw EQ labels use the "CEQ" prefix while the names and paths use
                            // "DrawEQ", and all three must carry the same page number.
                            pageSelectorFxDrawEqSelectionFuncs.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                                "SelectSSFxDrawEQPage" + (i + 1), new string[] { "CEQ" + (i + 1) },
                                "ControlTilePathEncodersFunctions.Ins.DrawEQ." + (i + 1)
                            ));
                        }

                        var pageSelectorFxDrawEqSelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot, regular, 0,
                            "ControlTilePathEncodersFunctions.Ins.DrawEQ",
                            "DrawEQPage",
                            inputGroupSpecs, pageSelectorFxDrawEqSelectionFuncs.ToArray(),
                            LedColourType.Magenta
                        );
                    }

                    foreach (var fxMtdType in MultiTapDelayTypes)
                    {
                        int numPages = fxMtdType.Key / 2;
                        var fxMultiTapDelayTypename = fxMtdType.Value;

                        // A type with a single page, here the two-tap delay, gets no page
                        // selector.
                        if (numPages > 1)
                        {
                            var pageSelectorFxMultiTapDelaySelectionFuncs = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
                            for (var i = 0; i < numPages; ++i)
                            {
                                // Page i covers taps 2i+1 and 2i+2, so page 2 of Multi4TapDelay is
                                // labelled "Tap 3-4". Each detail has two targets, matched by
                                // index to the two path and name pairs given to the group below.
                                pageSelectorFxMultiTapDelaySelectionFuncs.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                                    "SelectSSFx" + fxMultiTapDelayTypename.ToString() + ".Page" + (i + 1), new string[] { "Tap " + ((i * 2) + 1) + "-" + ((i * 2) + 2)},
                                    new string[] {
                                        "Fx" + fxMultiTapDelayTypename.ToString() + "Functions.Page" + (i + 1),
                                        "ControlTilePathEncodersFunctions.Ins." + fxMultiTapDelayTypename.ToString() + "." + (i + 1)
                                    }
                                ));
                            }

                            // Two path and name pairs: the Fx...Functions instance with
                            // "PageFunctions", and the encoder tile path with "MTDelayPage". Each
                            // detail's targets line up with these in the same order.
                            var paginatorSsFxMultiTapDelaySelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                                AssignerRegularity.PerRackSlot, regular, 0,
                                new string[] { "Fx" + fxMultiTapDelayTypename.ToString() + "Functions", "ControlTilePathEncodersFunctions.Ins." + fxMultiTapDelayTypename.ToString() },
                                new string[] { "PageFunctions", "MTDelayPage" },
                                inputGroupSpecs, pageSelectorFxMultiTapDelaySelectionFuncs.ToArray(),
                                LedColourType.Cyan
                            );
                        }
                    }
                    #endregion

                    #region ControlSelection
                    {                        
                        // One LED colour per band, indexed by band number, so any selectable
                        // DynamicEqTypes key above 4 would need more entries here.
                        LedColourType[] Colours = new LedColourType[]{ LedColourType.White, LedColourType.Green, LedColourType.Purple, LedColourType.Orange };
                        // The DynamicEqTypes key is the band count, and each selectable type gets
                        // one band selector with one function per band.
                        foreach (var dynamicEqType in DynamicEqTypes)
                        {
                            var numBands = dynamicEqType.Key;
                            // The single-band type is skipped, so with the current table, band
                            // selectors are built only for the 4-band and 2-band types.
                            if (numBands > 1)
                            {
                                string typeName = dynamicEqType.Value.ToString();
                                var bandSelectionFuncs = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
                                for (int i = 0; i < numBands; ++i)
                                {
                                    // Each band entry carries its own colour from Colours, while
                                    // the group itself uses NotSet. The labels give a short and a
                                    // long form, such as "B2" and "Band2".
                                    bandSelectionFuncs.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                                        "Select" + typeName + "Band" + (i + 1), new string[] { "B" + (i + 1), "Band" + (i + 1) },
                                        new string[] { "ControlTilePathEncodersFunctions.Ins." + typeName + ".Band" + (i + 1) },
                                        null,
                                        Colours[i]
                                    ));
                                }

								// This group passes the specifier's own regularity, while the page
								// groups above pass the PerRackSlot literal. The two agree for
								// specifiers of that regularity.
								var bandSelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
									regularity, regular, 0,
									new string[] { "ControlTilePathEncodersFunctions.Ins." + typeName },
									new string[] { "Band" },
									inputGroupSpecs, 
									bandSelectionFuncs.ToArray(), 
									LedColourType.NotSet
								);
							}
                        }

                        foreach (var fxAutoMixType in AutoMixTypes)
                        {
                            // Four channels per page, so for example AutoGain16 gets pages 1 to 4
                            // and AutoGain4 is skipped below.
                            var numPages = fxAutoMixType.Key / 4;
                            var fxAutoMixTypename = fxAutoMixType.Value;

                            string typeName = fxAutoMixTypename.ToString();
                            string functionsInstance = "Fx" + typeName + "Functions";
                            string paginatorRelativePath = "ControlTilePathEncodersFunctions.Ins." + typeName;

                            if (numPages > 1)
                            {
                                var pageSelectorAutoMixSelectionFuncs = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
                                for (int i = 0; i < numPages; ++i)
                                {
                                    // Each page pairs a panel target "<type>PanelFunctions.N" with
                                    // an encoder tile page, in the same order as the two paths
                                    // functionsInstance and paginatorRelativePath given to the
                                    // group.
                                    pageSelectorAutoMixSelectionFuncs.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                                        "Select" + typeName + "Page" + (i + 1), new string[] { "Page" + (i + 1), "Page " + (i + 1) },
                                        new string[] { typeName + "PanelFunctions." + (i + 1), "ControlTilePathEncodersFunctions.Ins." + typeName + "." + (i + 1) }
                                    ));
                                }

                                var pageSelectorAutoMixSelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                                    regularity, regular, 0,
                                    new string[] { functionsInstance, paginatorRelativePath },
                                    new string[] { "PanelFunctions", "AutoGainPage" },
                                    inputGroupSpecs, pageSelectorAutoMixSelectionFuncs.ToArray(),
                                    LedColourType.Yellow
                                );
                            }
                        }
                    }
                    {
                        // Indexed in step with NumMultiBandCompBands. Each name becomes both the
                        // function name suffix and the label, as in "SelectMultiBandCompMid".
                        var MBTypes = new string[]{"Low", "Mid", "High"};
                        var mbcRadioGroupFunctionDetails = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
                        for (int i = 0; i < NumMultiBandCompBands; i++)
                        {
                            // Target numbers are 1-based: Low maps to .1, Mid to .2 and High to
                            // .3, in both the per-band panel path and the encoder tile path.
                            mbcRadioGroupFunctionDetails.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                                "SelectMultiBandComp" + MBTypes[i], new string[] { MBTypes[i] },
                                new string[] { "FxMultiBandCompPerBandPanelFunctions." + (i + 1), "ControlTilePathEncodersFunctions.Ins.MultiBandComp." + (i + 1) }
                            ));
                        }

                        var updateTheListFxMultiBandCompControlTypeSelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                            regularity, regular, 0,
                            new string[] { "FxMultiBandCompFunctions", "ControlTilePathEncodersFunctions.Ins.MultiBandComp" },
                            new string[] { "PerBandPanelFunctions", "MBCompPage" },
                            inputGroupSpecs, mbcRadioGroupFunctionDetails.ToArray(),
                            LedColourType.Yellow
                        );
                    }
                    #endregion

                    #region PageSelection
                    {
                        {
							var psPathInfo = new List<PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails>();
							for (int i = 0; i < NumParametricEqPages; ++i)
							{
								// Each page shows four bands, so page 1 is labelled "Bands 1-4"
								// and page 2 "Bands 5-8".
								psPathInfo.Add(new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
										"SelectSSFxParametricEQ.Page" + (i + 1), new string[] { "Bands " + (i * 4 + 1) + "-" + (i * 4 + 4)},
										new string[] { "FxParametricEQFunctions.Page" + (i + 1), "ControlTilePathEncodersFunctions.Ins.ParametricEQ." + (i + 1) }
										));
							}

                            // Page selection
							var pageSelectorSsFxParametricEqSelectionFuncsGroup = new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                                AssignerRegularity.PerRackSlot, regular, 0,
                                new string[] { "FxParametricEQFunctions", "ControlTilePathEncodersFunctions.Ins.ParametricEQ" },
                                new string[] { "PageFunctions", "PEQPage" },
                                inputGroupSpecs, psPathInfo.ToArray(),
                                LedColourType.Magenta
                            );
                        }

                        // Built only when the instance that first ran creation had the constructor
                        // flag set.
                        if (tfaSelectionFunctionsEnabled)
                        {
                            // A two-entry view selector on slot L1 of the TfAnalyser content, with
                            // selectOnSwitchOff set only on the Main entry. Its targets use the
                            // CTPEFuncs prefix, while the group path uses
                            // ControlTilePathEncodersFunctions.
                            new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                                regularity, regular, 0,
                                "ControlTilePathEncodersFunctions.Ins.TfAnalyser.Content",
                                "L1",
                                inputGroupSpecs,
                                new AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails[]
                                {
                                    new AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                                        "TfAnalyser.SelectMainView", new string[]{"Main", "Main View"},
                                        "CTPEFuncs.Ins.TfAnalyser.L1.Main",
                                        selectOnSwitchOff: true
                                    ),
                                    new AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails(
                                        "TfAnalyser.SelectAltView", new string[]{"Alt", "Alt View"},
                                        "CTPEFuncs.Ins.TfAnalyser.L1.Alt"
                                    )
                                },
                                LedColourType.Red
                            );

                            // The name is "." plus the regularity and slot number, for example
                            // ".PerRackSlot3". The four slots L6, R6, B1 and B2 share one content
                            // path and are matched by index to the four targets of each detail.
                            // The first detail has no network function id and fills every slot
                            // with the blank function group. The second is keyed on
                            // FxTfAnalyser.IrIsVisible with PerRack regular 1 for every slot, and
                            // points the slots at the CTPEFuncs TfAnalyser paths with no
                            // specifiers.
                            new PRIRORA.AssignerGroups.LedDrivenGroupSwapper(
                                "." + regularity.ToString() + regular.ToString(),
                                new string[] { "ControlTilePathEncodersFunctions.Ins.TfAnalyser.Content", "ControlTilePathEncodersFunctions.Ins.TfAnalyser.Content",
                                "ControlTilePathEncodersFunctions.Ins.TfAnalyser.Content", "ControlTilePathEncodersFunctions.Ins.TfAnalyser.Content" },
                                new string[] { "L6", "R6", "B1", "B2" },
                                inputGroupSpecs,
                                new AssignerGroups.LedDrivenGroupSwapper.FunctionDetails[]
                                {
                                    new AssignerGroups.LedDrivenGroupSwapper.FunctionDetails(
                                        null,
                                        new string[]
                                        {
                                            AssignerGroups.FunctionGroup.BlankFunctionGroupId.Name,
                                            AssignerGroups.FunctionGroup.BlankFunctionGroupId.Name,
                                            AssignerGroups.FunctionGroup.BlankFunctionGroupId.Name,
                                            AssignerGroups.FunctionGroup.BlankFunctionGroupId.Name
                                        },
                                        new AssignerGroups.FunctionGroupSpecifier[]
                                        {
                                            AssignerGroups.FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(AssignerGroups.FunctionGroup.BlankFunctionGroupId),
                                            AssignerGroups.FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(AssignerGroups.FunctionGroup.BlankFunctionGroupId),
                                            AssignerGroups.FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(AssignerGroups.FunctionGroup.BlankFunctionGroupId),
                                            AssignerGroups.FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(AssignerGroups.FunctionGroup.BlankFunctionGroupId)
                                        }
                                    ),
                                    new AssignerGroups.LedDrivenGroupSwapper.FunctionDetails(
                                        new NetworkFunctionId("FxTfAnalyser.IrIsVisible", AssignerRegularity.PerRack, 1, 0, AssignerFunctionLocation.Here),
                                        new string[]
                                        {
                                            "CTPEFuncs.Ins.TfAnalyser.L6",
                                            "CTPEFuncs.Ins.TfAnalyser.R6",
                                            "CTPEFuncs.Ins.TfAnalyser.B1",
                                            "CTPEFuncs.Ins.TfAnalyser.B2"
                                        },
                                        null
                                    ),
                                }
                            );
                        }

                        // Page selection
                        new PRIRORA.AssignerGroups.RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot, regular, 0,
                            new string[] { "ControlTilePathEncodersFunctions.Ins.FPPO.Content",
                                "ControlTilePathEncodersFunctions.Ins.FPPO.Content",
                                "ControlTilePathEncodersFunctions.Ins.FPPO.Content" },
                            new string[] { "L1", "L6", "B3" },
                            inputGroupSpecs,
                            new AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails[]
                            {
                                new AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails("SelectFftAnalyserNormalPage", new string[]{"Line"},
                                    new string[]
                                    {
                                        AssignerGroups.FunctionGroup.BlankFunctionGroupId.Name, // Spectrogram col 1
                                        "CTPEFuncs.Ins.FPPO.Content.L6.ShowMax", // spectrogram col 2
                                        AssignerGroups.FunctionGroup.BlankFunctionGroupId.Name // spectrogram col 3
                                    },
                                    new AssignerGroups.FunctionGroupSpecifier[]
                                    {
                                        AssignerGroups.FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(AssignerGroups.FunctionGroup.BlankFunctionGroupId),
                                        functionSpecifier,
                                        AssignerGroups.FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(AssignerGroups.FunctionGroup.BlankFunctionGroupId)
                                    },
                                    LedColourType.NotSet, selectOnSwitchOff: true),
                                new AssignerGroups.RadioGroupSelectionFunctions.FunctionDetails("SelectFftAnalyserSpecgramPage", new string[]{"Spec", "Spectrogram"},
                                    new string[]
                                    {
                                        "CTPEFuncs.Ins.FPPO.Content.L1.SpecgramClear",
                                        "CTPEFuncs.Ins.FPPO.Content.L6.SpecgramWipe",
                                        "CTPEFuncs.Ins.FPPO.Content.B3.UserTime"
                                    })
                            },
                            LedColourType.Red
                            );
                    }
                    #endregion
                }
            }
        }
	}
}
