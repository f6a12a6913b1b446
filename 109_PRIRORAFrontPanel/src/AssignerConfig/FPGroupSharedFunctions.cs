/*
 * Builds the front-panel selection functions that let one button pick a sub-section or a page in
 * the strip and bay function panels, for every path regularity that can show there. Each block
 * first works out which function group specifiers the group applies to, by filtering a set of
 * regularities with a PathRegularityConfig test and flattening each one's specifiers. It then
 * constructs a RadioGroupSelectionFunctions that pairs named function groups with sub-group names
 * and one FunctionDetails per choice. OR, AND and base-colour switches are then defined over the
 * ids of those choices. None of the constructed objects is stored, so any effect comes from their
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.DisplayUtils;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig
{
	/// <summary>
	/// Group builder that adds no control or function groups of its own; all of its work happens in
	/// BuildSelectionFunctions.
	/// </summary>
	class FPGroupSharedFunctions : GroupBuilder
	{
		/// <summary>
		/// Holds no state, so the constructor has nothing to set up.
		/// </summary>
		public FPGroupSharedFunctions ()
		{
		}
		
		/// <summary>
		/// Left empty, so this builder adds no control groups.
		/// </summary>
		protected override void BuildControlGroups ()
		{
		}
		
		/// <summary>
		/// Left empty, so this builder adds no function groups.
		/// </summary>
		protected override void BuildFunctionGroups ()
		{
		}
		
		/// <summary>
		/// Runs the three builders in a fixed order: strip sub-sections, then strip pages, then bay
		/// pages.
		/// </summary>
		protected override void BuildSelectionFunctions ()
		{
			// Builds the radio groups that switch between sub-sections inside each strip section,
			// such as Delay versus All Pass.
			BuildStripPathSubSectionSelectionFunctions();
			// Builds the page choices within each strip sub-section, plus the switches and colour
			// changers that depend on them.
			BuildStripPathPageSelectionFunctions();
			// Builds the bay page choices, which drive several bay function groups at once.
			BuildBayPathPageSelectionFunctions();
		}
		
		/// <summary>
		/// Each section gets one radio group on the "SubSection" sub-group of its
		/// "StripFPSection.*" group. Each choice names a selection function, its display legends
		/// (short and long forms where two are given) and the "StripFPSubSection.*" group it brings
		/// up. All regularities are PerStrip with both indices 0.
		/// </summary>
		private static void BuildStripPathSubSectionSelectionFunctions ()
		{
			// Delay, EQ and Dynamics use this full swappable set without filtering. Panner narrows
			// it further down to regularities that have a pan.
			var swappableStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpFunctionGroupSpecifiers;
			
			//----------------------------------------------------------------
			// Section RS - Allpass/Delay
			//----------------------------------------------------------------
			
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSection.AllPassDelay",
				"SubSection",
				swappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDelaySubSection",
						new[] { "Delay" },
						"StripFPSubSection.AllPassDelay.Delay"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelAllPassSubSection",
						new[] { "All", "All Pass" },
						"StripFPSubSection.AllPassDelay.AllPass"
					)
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - EQ
			//----------------------------------------------------------------
			
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSection.EQ",
				"SubSection",
				swappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQFiltersSubSection",
						new[] { "Filt", "Filters" },
						"StripFPSubSection.EQ.Filters"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQBand1SubSection",
						new[] { "EQ 1" },
						"StripFPSubSection.EQ.Band1"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQBand2SubSection",
						new[] { "EQ 2" },
						"StripFPSubSection.EQ.Band2"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQBand3SubSection",
						new[] { "EQ 3" },
						"StripFPSubSection.EQ.Band3"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQBand4SubSection",
						new[] { "EQ 4" },
						"StripFPSubSection.EQ.Band4"
					)
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - Dynamics
			//----------------------------------------------------------------
			
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSection.Dynamics",
				"SubSection",
				swappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDynamicsCompSubSection",
						new[] { "Comp", "Compressor" },
						"StripFPSubSection.Dynamics.Comp"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDynamicsGateSubSection",
						new[] { "Gate" },
						"StripFPSubSection.Dynamics.Gate"
					)
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - Panner
			//----------------------------------------------------------------
			
			var pannerSwappableStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpRegularities.
				Where
				(
					curRegularity => PathRegularityConfig.HasPan(curRegularity)
				
				).
				SelectMany
				(
					curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()
				
				).
				ToArray();
				
			// The panner sub-section group is limited to regularities with a pan, and unlike the
			// earlier groups here it passes an LED colour (purple).
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSection.Panner",
				"SubSection",
				pannerSwappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelLeftRightDivSubSection",
						new[] { "LRDv", "L/R/Div" },
						"StripFPSubSection.Panner.LeftRightDiv"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelFrontRearLFESubSection",
						new[] { "FRLf", "F/R/LFE" },
						"StripFPSubSection.Panner.FrontRearLFE"
					)
				},
				LedColourType.Purple
			);
		}
		
		/// <summary>
		/// Each block targets the "Page" sub-group of a "StripFPSubSection.*" group, and most
		/// filter the swappable strip regularities by the processing they have (all-pass, EQ,
		/// dynamics, pan). Where a FunctionDetails sets isDefaultSelected, that choice is the one
		/// marked as default for its group; groups without the flag mark none.
		/// </summary>
		private static void BuildStripPathPageSelectionFunctions ()
		{
			// The fader page group uses the whole swappable set, because it is not tied to any
			// optional processing block.
			var swappableStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpFunctionGroupSpecifiers;
			
			//----------------------------------------------------------------
			// Section RS - Fader
			//----------------------------------------------------------------

			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.Fader.Fader",
				"Page",
				swappableStripFpFunctionGroupSpecifiers.ToArray(),
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelFaderGainPage",
						new[] { "Gain" },
						"StripFPPage.Fader.Fader.Gain"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelFaderDimPage",
						new[] { "Dim" },
						"StripFPPage.Fader.Fader.Dim"
					)
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - Allpass/Delay
			//----------------------------------------------------------------
			
			var swappableAllPassStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpRegularities.
				Where
				(
					curRegularity => PathRegularityConfig.HasAllPass(curRegularity)

				).
				SelectMany
				(
					curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()

				);
			
			// The all-pass specifier query above is still a deferred LINQ sequence; this ToArray
			// is where HasAllPass and GetFunctionGroupSpecifiers actually run.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.AllPassDelay.AllPass",
				"Page",
				swappableAllPassStripFpFunctionGroupSpecifiers.ToArray(),
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelAllPassFreqPage",
						new[] { "Freq" },
						"StripFPPage.AllPassDelay.AllPass.Freq"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelAllPassQPage",
						new[] { "Q" },
						"StripFPPage.AllPassDelay.AllPass.Q",
						isDefaultSelected: true
					)
				},
				LedColourType.Orange
			);
			
			//----------------------------------------------------------------
			// Section RS - EQ
			//----------------------------------------------------------------
			
			var swappableEqStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpRegularities.
				Where
				(
					curRegularity => PathRegularityConfig.HasEQ(curRegularity)
				
				).
				SelectMany
				(
					curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()
				
				).
				ToArray();
					
			//----------------------------------------------------------------
			// Section RS - EQ - Filters
			//----------------------------------------------------------------
			
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.EQ.Filters",
				"Page",
				swappableEqStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQFiltersHPFPage",
						new[] { "HPF" },
						"StripFPPage.EQ.Filters.HPF"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQFiltersLPFPage",
						new[] { "LPF" },
						"StripFPPage.EQ.Filters.LPF"
					)
				},
				LedColourType.Red
			);
			
			//----------------------------------------------------------------
			// Section RS - EQ - Band 1/2/3/4
			//----------------------------------------------------------------
			
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				new[]
				{
					"StripFPSubSection.EQ.Band1",
					"StripFPSubSection.EQ.Band2",
					"StripFPSubSection.EQ.Band3",
					"StripFPSubSection.EQ.Band4",
				},
				new[]
				{
					"Page",
					"Page",
					"Page",
					"Page",
				},
				swappableEqStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQBandGainPage",
						new[] { "Gain" },
						new[]
						{
							"StripFPPage.EQ.Band1.Gain",
							"StripFPPage.EQ.Band2.Gain",
							"StripFPPage.EQ.Band3.Gain",
							"StripFPPage.EQ.Band4.Gain",
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQBandQPage",
						new[] { "Q" },
						new[]
						{
							"StripFPPage.EQ.Band1.Q",
							"StripFPPage.EQ.Band2.Q",
							"StripFPPage.EQ.Band3.Q",
							"StripFPPage.EQ.Band4.Q",
						},
						isDefaultSelected: true
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelEQBandFreqPage",
						new[] { "Freq" },
						new[]
						{
							"StripFPPage.EQ.Band1.Freq",
							"StripFPPage.EQ.Band2.Freq",
							"StripFPPage.EQ.Band3.Freq",
							"StripFPPage.EQ.Band4.Freq",
						}
					)
				},
				LedColourType.Green
			);
			
			//----------------------------------------------------------------
			// Section RS - Dynamics
			//----------------------------------------------------------------
			
			var swappableDynamicsStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpRegularities.
				Where
				(
					curRegularity => PathRegularityConfig.HasDynamics(curRegularity)
				
				).
				SelectMany
				(
					curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()
				
				).
				ToArray();
			
			// Compressor and gate pages share the dynamics-filtered specifiers but are separate
			// radio groups, each with its own colour. In the compressor group, Make-Up is the
			// default page.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.Dynamics.Comp",
				"Page",
				swappableDynamicsStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDynamicsCompThresholdPage",
						new[] { "Thresh", "Threshold" },
						"StripFPPage.Dynamics.Comp.Threshold"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDynamicsCompMakeUpPage",
						new[] { "Make-Up" },
						"StripFPPage.Dynamics.Comp.MakeUp",
						isDefaultSelected: true
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDynamicsCompRatioPage",
						new[] { "Ratio" },
						"StripFPPage.Dynamics.Comp.Ratio"
					)
				},
				LedColourType.LightBlue
			);
			
			// The gate page group has no isDefaultSelected entry, unlike the compressor group
			// above.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.Dynamics.Gate",
				"Page",
				swappableDynamicsStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDynamicsGateThresholdPage",
						new[] { "Thresh", "Threshold" },
						"StripFPPage.Dynamics.Gate.Threshold"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelDynamicsGateRangePage",
						new[] { "Range" },
						"StripFPPage.Dynamics.Gate.Range"
					)
				},
				LedColourType.Yellow
			);
				
			//----------------------------------------------------------------
			// Section RS - Panner
			//----------------------------------------------------------------

			var swappablePannerStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpRegularities.
				Where
				(
					curRegularity => PathRegularityConfig.HasPan(curRegularity)
				
				).
				SelectMany
				(
					curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()
				
				).
				ToArray();
			
			// Left/right/divergence pages take their legends from StandardLegends, not from
			// literal arrays. The same legend sets are reused for the per-bus pan pages further
			// down.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.Panner.LeftRightDiv",
				"Page",
				swappablePannerStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelPannerLeftRightPage",
						StandardLegends.PanLeftRightLegends,
						"StripFPPage.Panner.Panner.PanLeftRight"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelPannerWidthPage",
						StandardLegends.PanWidthLegends,
						"StripFPPage.Panner.Panner.PanWidth"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelPannerDivergencePage",
						StandardLegends.PanDivergenceLegends,
						"StripFPPage.Panner.Panner.PanDivergence"
					)
				},
				LedColourType.Purple
			);
			
			// Front/rear, depth and LFE pages form the second panner page group, targeting the
			// FrontRearLFE sub-section created earlier.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.Panner.FrontRearLFE",
				"Page",
				swappablePannerStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelPannerFrontRearPage",
						StandardLegends.PanFrontRearLegends,
						"StripFPPage.Panner.Panner.PanFrontRear"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelPannerDepthPage",
						StandardLegends.PanDepthLegends,
						"StripFPPage.Panner.Panner.PanDepth"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelPannerLfePage",
						StandardLegends.PanLfeLegends,
						"StripFPPage.Panner.Panner.PanLFEGain"
					)
				},
				LedColourType.Purple
			);
			
			//----------------------------------------------------------------
			// Section RS - Input
			//----------------------------------------------------------------
			
			var inputSwappableStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpFunctionGroupSpecifiers;
			
			// This form takes parallel arrays: group i of the first array is paired with sub-group
			// i of the second, and each FunctionDetails gives one target per group in the same
			// order. For example, "SelectFunctionPanelInputTrimPage1" selects
			// "StripFPPage.Input.Input.Trim1" in the "Page" sub-group and
			// "StripFunctions.InputSection.InputA" in "InputSection". All six choices must keep
			// two targets to match the two groups.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				new[]
				{
					"StripFPSubSection.Input.Input",
					"StripFunctions.LowerPanel",
				},
				new[]
				{
					"Page",
					"InputSection",
				},
				inputSwappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelInputTrimPage1",
						new[] { "Trim" },
						new[]
						{
							"StripFPPage.Input.Input.Trim1",
							"StripFunctions.InputSection.InputA"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelInputTrimPage2",
						new[] { "Trim" },
						new[]
						{
							"StripFPPage.Input.Input.Trim2",
							"StripFunctions.InputSection.InputB"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelInputLinePage1",
						new[] { "Line" },
						new[]
						{
							"StripFPPage.Input.Input.Line1",
							"StripFunctions.InputSection.InputA"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelInputLinePage2",
						new[] { "Line" },
						new[]
						{
							"StripFPPage.Input.Input.Line2",
							"StripFunctions.InputSection.InputB"
						}
					),

					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelInputRoutesPage1",
						new[] { "Routes" },
						new[]
						{
							"StripFPPage.Input.Input.Routes1",
							"StripFunctions.InputSection.InputA"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelInputRoutesPage2",
						new[] { "Routes" },
						new[]
						{
							"StripFPPage.Input.Input.Routes2",
							"StripFunctions.InputSection.InputB"
						}
					)
				}
			);
			
			// Defines "SelectFunctionPanelInputRoutes" as an OR over the two routes-page
			// selections from the input group above. With one "Routes" legend it stands for
			// whichever input's routes page is chosen.
			new OrSwitchFunction
			(
				"SelectFunctionPanelInputRoutes",
				AssignerRegularity.PerStrip,
				0,
				0,
				new[] { "Routes" },
				new NetworkFunctionId[]
				{
					new NetworkFunctionId("SelectFunctionPanelInputRoutesPage1", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					new NetworkFunctionId("SelectFunctionPanelInputRoutesPage2", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
				}
			);
			
			// An OR switch with the same shape, combining the A and B insert selections under one
			// bay-level id.
			new OrSwitchFunction
			(
				"Bay.SelectInsert",
				AssignerRegularity.PerStrip,
				0,
				0,
				new[] { "BaySelectInsert" },
				new NetworkFunctionId[]
				{
					new NetworkFunctionId("Bay.SelectInsertA", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					new NetworkFunctionId("Bay.SelectInsertB", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - Input
			//----------------------------------------------------------------
			
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFunctions",
				"Input",
				inputSwappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectStripInputTrimPage1",
						new[] { "Trim" },
						"StripFunctions.Input.Trim1"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectStripInputTrimPage2",
						new[] { "Trim" },
						"StripFunctions.Input.Trim2"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectStripInputGainPage1",
						new[] { "Trim" },
						"StripFunctions.Input.Gain1"
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectStripInputGainPage2",
						new[] { "Trim" },
						"StripFunctions.Input.Gain2"
					)
				}
			);
			
			// The AND switches tie one choice in the function-panel input group to one in the
			// "StripFunctions"/"Input" group. This one pairs InputTrimPage1 with
			// SelectStripInputTrimPage1, so it covers trim on input A in both places.
			new AndSwitchFunction
			(
				"SelectStripInputATrim",
				AssignerRegularity.PerStrip,
				0,
				0,
				new[] { "Trim" },
				new NetworkFunctionId[]
				{
					new NetworkFunctionId("SelectFunctionPanelInputTrimPage1", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					new NetworkFunctionId("SelectStripInputTrimPage1", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
				}
			);
			
			// Same as the input A trim switch, but for the second trim pages (input B).
			new AndSwitchFunction
			(
				"SelectStripInputBTrim",
				AssignerRegularity.PerStrip,
				0,
				0,
				new[] { "Trim" },
				new NetworkFunctionId[]
				{
					new NetworkFunctionId("SelectFunctionPanelInputTrimPage2", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					new NetworkFunctionId("SelectStripInputTrimPage2", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
				}
			);
			
			// Gain is paired with the "Line" pages of the function-panel input group (LinePage1),
			// not with a trim page.
			new AndSwitchFunction
			(
				"SelectStripInputAGain",
				AssignerRegularity.PerStrip,
				0,
				0,
				new[] { "Gain" },
				new NetworkFunctionId[]
				{
					new NetworkFunctionId("SelectFunctionPanelInputLinePage1", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					new NetworkFunctionId("SelectStripInputGainPage1", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
				}
			);
			
			// Input B counterpart: LinePage2 combined with SelectStripInputGainPage2.
			new AndSwitchFunction
			(
				"SelectStripInputBGain",
				AssignerRegularity.PerStrip,
				0,
				0,
				new[] { "Gain" },
				new NetworkFunctionId[]
				{
					new NetworkFunctionId("SelectFunctionPanelInputLinePage2", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					new NetworkFunctionId("SelectStripInputGainPage2", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - Mute Group
			//----------------------------------------------------------------
			
			var muteGroupSwappableStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpFunctionGroupSpecifiers;
			
			// The mute-group radio group drives both the strip "Page" sub-group and the bay
			// "SafeMG" sub-group. Choosing MG or Safe therefore sets "StripFPPage.MG.MG.*" and the
			// matching "BayFPPage.MGVCA.*" page together.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				new[]
				{
					"StripFPSubSection.MG.MG",
					"BayFPSection.MGVCA",
				},
				new[]
				{
					"Page",
					"SafeMG",
				},
				muteGroupSwappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelMuteGroupMuteGroupPage",
						new[] { "MG" },
						new[]
						{
							"StripFPPage.MG.MG.MG",
							"BayFPPage.MGVCA.MGVCA"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectFunctionPanelMuteGroupSafePage",
						new[] { "Safe" },
						new[]
						{
							"StripFPPage.MG.MG.Safe",
							"BayFPPage.MGVCA.SafeVCA"
						}
					)
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - Busses
			//----------------------------------------------------------------
			
			var parameterEncoderNames = new[] { "PanLeftRight", "PanWidth", "PanDivergence", "PanFrontRear", "PanDepth", "PanLFEGain" };
			// This array is index-aligned with parameterEncoderNames: entry i holds the legends
			// for encoder name i, so both arrays must keep the same length and order.
			var parameterEncoderGains = new[]
			{
				StandardLegends.PanLeftRightLegends,
				StandardLegends.PanWidthLegends,
				StandardLegends.PanDivergenceLegends,
				StandardLegends.PanFrontRearLegends,
				StandardLegends.PanDepthLegends,
				StandardLegends.PanLfeLegends,
			};
			
			// Keeps only bus routing destinations that are not dry and have a per-bus pan. Each
			// one left gets its own page radio group in the loop below.
			var busRoutingDestRegularities = PathRegularityConfig.AllBusRoutingDestRegularities.
				Where
				(
					curRegularity => !AssignerRegularityHelper.IsDry(curRegularity)
				
				).
				Where
				(
					curRegularity => PathRegularityConfig.HasPerBusPanAsBusRoutingDest(curRegularity)
				
				);
			
			// Each bus regularity produces one radio group on "StripFPSubSection.<bus>.<bus>",
			// coloured with that regularity's colour from ColourConstants.
			foreach (var curBusRegularity in busRoutingDestRegularities)
			{
				// The lambda reads the loop variable curBusRegularity, and the ToArray runs inside
				// the same iteration, so each bus sees only its own value. && binds tighter than
				// ||: a strip regularity is kept if the bus is an aux and the strip routes to
				// auxes, or the bus is a stem and the strip routes to stems.
				var busSwappableStripFpFunctionGroupSpecifiers = StripFPFunctionsGroups.SwappableStripFpRegularities.
					Where
					(
						curRegularity =>
							PathRegularityConfig.IsAux(curBusRegularity) && PathRegularityConfig.RoutesToAuxes(curRegularity, true) ||
							PathRegularityConfig.IsStem(curBusRegularity) && PathRegularityConfig.RoutesToStems(curRegularity, true)
					
					).
					SelectMany
					(
						curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()
					
					).
					ToArray();
				
				// Filled afresh for each bus, so details never carry over from one bus to the
				// next.
				var functionDetails = new List<RadioGroupSelectionFunctions.FunctionDetails>();
				
				// Walks the six pan encoders by index so that the name and legend arrays stay
				// paired.
				for(int encoderIndex = 0; encoderIndex < parameterEncoderNames.Length; encoderIndex++)
				{
					// Used both in the selection function id and in the target page group name.
					var curPerEncoderName = parameterEncoderNames[encoderIndex];
					// Taken from the same index as the encoder name.
					var curPerEncoderGains = parameterEncoderGains[encoderIndex];
					
					// This test depends only on the bus, not on the encoder, so for one bus it
					// adds a gain page to either all six encoders or none.
					if
					(
						PathRegularityConfig.HasPerBusLevelAsBusRoutingDest(curBusRegularity)
					)
					{
						// Added before the matching pan page, so the order runs gain, pan, gain,
						// pan. For a bus whose string form is R and encoder "PanWidth", the id is
						// "SelectFunctionPanelRPanWidthGainPage" and the group is
						// "StripFPPage.R.R.PanWidthGain". A bus with per-bus level therefore ends
						// up with 12 details, and one without ends up with 6.
						functionDetails.Add
						(
							new RadioGroupSelectionFunctions.FunctionDetails
							(
								"SelectFunctionPanel" + curBusRegularity + curPerEncoderName + "GainPage",
								StandardLegends.GainLegends,
								"StripFPPage." + curBusRegularity + "." + curBusRegularity + "." + curPerEncoderName + "Gain"
							)
						);
					}
					
					// Always added. For bus R and encoder "PanDepth" this gives id
					// "SelectFunctionPanelRPanDepthPage", targeting "StripFPPage.R.R.PanDepth",
					// with that encoder's pan legends.
					functionDetails.Add
					(
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectFunctionPanel" + curBusRegularity + curPerEncoderName + "Page",
							curPerEncoderGains,
							"StripFPPage." + curBusRegularity + "." + curBusRegularity + "." + curPerEncoderName
						)
					);
				}
				
				// The details list is copied to an array here, after all six encoders have been
				// processed.
				new RadioGroupSelectionFunctions
				(
					AssignerRegularity.PerStrip,
					0,
					0,
					"StripFPSubSection." + curBusRegularity + "." + curBusRegularity,
					"Page",
					busSwappableStripFpFunctionGroupSpecifiers,
					functionDetails.ToArray(),
					ColourConstants.GetRegularityColour(curBusRegularity)
				);
			}
			
			//----------------------------------------------------------------
			// Section RS - Query Encoder
			//----------------------------------------------------------------
			
			var queryEncoderSwappableStripFpFunctionGroupSpecifiers = PathRegularityConfig.AllPathRegularities.
				SelectMany
				(
					curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()
				
				).
				ToArray();
			
			// Materialised once because it is iterated for each base id in the colour-changer loop
			// below.
			var allPathRegularities = PathRegularityConfig.AllPathRegularities.ToArray();
			
			// Ends with four entries in order: pan then gain for left/right, then pan then gain
			// for width.
			var functionDetailsList = new List<RadioGroupSelectionFunctions.FunctionDetails>();
			
			// These strings are used only as text inside the ids and group names built below;
			// nothing here calls them. The parentheses become part of each name.
			var baseIds = new[] { "QueryPanLeftRightFunction()", "QueryPanWidthFunction()" };
			// Index-aligned with baseIds, giving the legends for each base id's pan choice.
			var baseIdLegends = new[] { StandardLegends.PanLeftRightLegends, StandardLegends.PanWidthLegends };
			
			// Each base id yields a pan-page choice and a gain-page choice in the query encoder
			// group.
			for (int baseIdIndex = 0; baseIdIndex < baseIds.Length; baseIdIndex++)
			{
				// The current base id is shared by both the pan and gain names built next.
				var curBaseId = baseIds[baseIdIndex];
				// For the first base id this gives "PanPage.QueryPanLeftRightFunction()".
				var panFunctionId = string.Format("PanPage.{0}", curBaseId);
				// For the first base id this gives "GainPage.QueryPanLeftRightFunction()".
				var gainFunctionId = string.Format("GainPage.{0}", curBaseId);
				
				// Target group is "StripFPPage.Query." plus the base id, e.g.
				// "StripFPPage.Query.QueryPanWidthFunction()".
				functionDetailsList.Add
				(
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						panFunctionId,
						baseIdLegends[baseIdIndex],
						"StripFPPage.Query." + curBaseId
					)
				);
				
				// Gain choices always use StandardLegends.GainLegends, whatever the base id. Their
				// group name appends "Gain" after the parentheses, e.g.
				// "StripFPPage.Query.QueryPanLeftRightFunction()Gain".
				functionDetailsList.Add
				(
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						gainFunctionId,
						StandardLegends.GainLegends,
						"StripFPPage.Query." + curBaseId + "Gain"
					)
				);
			}
			
			// The query encoder group applies to every path regularity, not only the swappable
			// strip ones, and uses the "QueryPage" sub-group instead of "Page".
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				"StripFPSubSection.QueryEncoder",
				"QueryPage",
				queryEncoderSwappableStripFpFunctionGroupSpecifiers,
				functionDetailsList.ToArray()
			);
			
			// Base Colour changer
			
			foreach (var curBaseId in baseIds)
			{
				// Rebuilt with the same format as in the loop above, so each colour switch points
				// at the same pan selection id that the query group defined.
				var panFunctionId = string.Format("PanPage.{0}", curBaseId);
				// Must match the gain id used in the query encoder group for the same base id.
				var gainFunctionId = string.Format("GainPage.{0}", curBaseId);
				
				// Crosses every base id with every path regularity, giving two colour switches per
				// pair: with 2 base ids and N regularities, 4N switches in total.
				foreach (var curRegularity in allPathRegularities)
				{
					// For regularity R and the first base id this is
					// "RColour.PanPage.QueryPanLeftRightFunction()", so each regularity gets its
					// own id.
					var colourId = string.Format("{0}Colour.{1}", curRegularity, panFunctionId);
					// Same pattern for the gain selection, e.g.
					// "RColour.GainPage.QueryPanWidthFunction()".
					var colourGainId = string.Format("{0}Colour.{1}", curRegularity, gainFunctionId);
					
					// Ties the pan selection function to the colour of regularity R under an id
					// unique to that pair.
					new BaseColourChangeSwitch
					(
						panFunctionId,
						AssignerRegularity.PerStrip,
						0,
						0,
						colourId,
						ColourConstants.GetRegularityColour(curRegularity)
					);
					
					// Same as the pan switch, for the gain selection function.
					new BaseColourChangeSwitch
					(
						gainFunctionId,
						AssignerRegularity.PerStrip,
						0,
						0,
						colourGainId,
						ColourConstants.GetRegularityColour(curRegularity)
					);
				}
			}
		}
		
		/// <summary>
		/// Bay groups filter all path regularities, not just the swappable strip ones. Each radio
		/// group drives several bay groups at once (front panel, parameter page, knobs, and for EQ
		/// also labels and the filter type picker) through parallel group and target arrays.
		/// </summary>
		private static void BuildBayPathPageSelectionFunctions ()
		{
			//----------------------------------------------------------------
			// Section RS - EQ
			//----------------------------------------------------------------
			
			var eqSwappableStripFpFunctionGroupSpecifiers = PathRegularityConfig.AllPathRegularities.Where(curRegularity => PathRegularityConfig.HasEQ(curRegularity)).
				SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()).
				ToArray();
			{
				// Five groups, five sub-groups, and five targets per choice must stay aligned by
				// position. The FFT offset choice sends the label and picker positions to the
				// blank function group and gives those two an explicit blank specifier, leaving
				// the other three null. Filter choices set a red base colour while the group as a
				// whole is green. After this group, two OR switches combine the HPF and LPF
				// selections in both orders and set a red base colour on each. The surrounding
				// braces only limit scope.
				new RadioGroupSelectionFunctions
				(
					AssignerRegularity.PerStrip,
					0,
					0,
					new[]
					{
						"BayFPSection.EQ",
						BayParamFunctionGroups.EqSectionGroupName,
						BayKnobsFunctionGroups.EqSectionGroupName,
						"BayFullEQFunctions",
						"BayPopupFunctions",
					},
					new[]
					{
						"Page",
						"Page",
						"Page",
						"EQLabelFunctions",
						"FilterTypePicker",
					},
					eqSwappableStripFpFunctionGroupSpecifiers,
					new[]
					{
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectBayFunctionPanelEQFiltersPage.HPF",
							new[] { "Filters" },
							new[]
							{
								"BayFPPage.EQ.HPF",
								"BayParamPage.EQ.HPF",
								BayKnobsFunctionGroups.EqHpfPageGroupName,
								"BayFullEQLabelFunctions.HPF",
								"FilterTypePickerFunctions.HPF"
							},
							baseColour: LedColourType.Red
						),
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectBayFunctionPanelEQFiltersPage.LPF",
							new[] { "Filters" },
							new[]
							{
								"BayFPPage.EQ.LPF",
								"BayParamPage.EQ.LPF",
								BayKnobsFunctionGroups.EqLpfPageGroupName,
								"BayFullEQLabelFunctions.LPF",
								"FilterTypePickerFunctions.LPF"
							},
							baseColour: LedColourType.Red
						),
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectBayFunctionPanelEQBand1Page",
							new[] { "EQ 1" },
							new[]
							{
								"BayFPPage.EQ.Band1",
								"BayParamPage.EQ.Band1",
								BayKnobsFunctionGroups.EqBand1PageGroupName,
								"BayFullEQLabelFunctions.1",
								"FilterTypePickerFunctions.1"
							}
						),
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectBayFunctionPanelEQBand2Page",
							new[] { "EQ 2" },
							new[]
							{
								"BayFPPage.EQ.Band2",
								"BayParamPage.EQ.Band2",
								BayKnobsFunctionGroups.EqBand2PageGroupName,
								"BayFullEQLabelFunctions.2",
								"FilterTypePickerFunctions.2"
							}
						),
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectBayFunctionPanelEQBand3Page",
							new[] { "EQ 3" },
							new[]
							{
								"BayFPPage.EQ.Band3",
								"BayParamPage.EQ.Band3",
								BayKnobsFunctionGroups.EqBand3PageGroupName,
								"BayFullEQLabelFunctions.3",
								"FilterTypePickerFunctions.3"
							}
						),
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectBayFunctionPanelEQBand4Page",
							new[] { "EQ 4" },
							new[]
							{
								"BayFPPage.EQ.Band4",
								"BayParamPage.EQ.Band4",
								BayKnobsFunctionGroups.EqBand4PageGroupName,
								"BayFullEQLabelFunctions.4",
								"FilterTypePickerFunctions.4"
							}
						),
						
						new RadioGroupSelectionFunctions.FunctionDetails
						(
							"SelectBayParamFftOffsetSubPage",
							new[] { "FFT Offset" },
							new[]
							{
								"BayFPPage.EQ.FFT",
								"BayParamPage.EQ.FFT",
								BayKnobsFunctionGroups.EqFFTPageGroupName,
								FunctionGroup.BlankFunctionGroupId.Name,
								FunctionGroup.BlankFunctionGroupId.Name,
							},
							new FunctionGroupSpecifier[]
							{
								null,
								null,
								null,
								FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(FunctionGroup.BlankFunctionGroupId),
								FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(FunctionGroup.BlankFunctionGroupId),
							},
							baseColour: LedColourType.Red
						)
					},
					LedColourType.Green
				);
				
				((AssignerFunction)new OrSwitchFunction
				(
					"SelectBayFunctionPanelEQFiltersPage.HpfOrLpf",
					AssignerRegularity.PerStrip,
					0,
					0,
					new[] { "Filters" },
					new NetworkFunctionId[]
					{
						new NetworkFunctionId("SelectBayFunctionPanelEQFiltersPage.HPF", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
						new NetworkFunctionId("SelectBayFunctionPanelEQFiltersPage.LPF", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					}
				)).SetBaseColour(LedColourType.Red, true);
				
				((AssignerFunction)new OrSwitchFunction
				(
					"SelectBayFunctionPanelEQFiltersPage.LpfOrHpf",
					AssignerRegularity.PerStrip,
					0,
					0,
					new[] { "Filters" },
					new NetworkFunctionId[]
					{
						new NetworkFunctionId("SelectBayFunctionPanelEQFiltersPage.LPF", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
						new NetworkFunctionId("SelectBayFunctionPanelEQFiltersPage.HPF", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.AudioServer),
					}
				)).SetBaseColour(LedColourType.Red, true);
			}
			
			//----------------------------------------------------------------
			// Section RS - Dynamics
			//----------------------------------------------------------------
			
			var dynamicsSwappableStripFpFunctionGroupSpecifiers = PathRegularityConfig.AllPathRegularities.Where(curRegularity => PathRegularityConfig.HasDynamics(curRegularity)).
				SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()).
				ToArray();
			
			// Comp and Gate each select the matching page in the bay front panel, parameter and
			// knob groups, paired by position with the three "Page" sub-groups.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				new[]
				{
					"BayFPSection.Dynamics",
					BayParamFunctionGroups.DynamicsSectionGroupName,
					BayKnobsFunctionGroups.DynamicsSectionGroupName,
				},
				new[]
				{
					"Page",
					"Page",
					"Page",
				},
				dynamicsSwappableStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectBayFunctionPanelDynCompPage",
						new[] { "Comp" },
						new[]
						{
							"BayFPPage.Dynamics.Comp",
							"BayParamPage.Dynamics.Comp",
							BayKnobsFunctionGroups.CompPageGroupName,
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectBayFunctionPanelDynGatePage",
						new[] { "Gate" },
						new[]
						{
							"BayFPPage.Dynamics.Gate",
							"BayParamPage.Dynamics.Gate",
							BayKnobsFunctionGroups.GatePageGroupName,
						}
					)
				}
			);
			
			//----------------------------------------------------------------
			// Section RS - External Controls
			//----------------------------------------------------------------
			
			var externalControlStripFpFunctionGroupSpecifiers = PathRegularityConfig.AllPathRegularities.Where
			(
				curRegularity => PathRegularityConfig.HasOscProcessingBlock(curRegularity)
			).
			SelectMany
			(
				curRegularity => GetFunctionGroupSpecifiers(curRegularity).ToArray()
			).
			ToArray();
			
			// Limited to regularities that have an OSC processing block. The default choice, named
			// after NoFunctionId, shows "None" and puts the parameter group onto the blank
			// function group. Each other choice selects the matching page in both the front-panel
			// and parameter groups.
			new RadioGroupSelectionFunctions
			(
				AssignerRegularity.PerStrip,
				0,
				0,
				new[]
				{
					"BayFPSection.ExternalControl",
					BayParamFunctionGroups.PerExternalControlSectionGroupName,
				},
				new[]
				{
					"Page",
					"Page",
				},
				externalControlStripFpFunctionGroupSpecifiers,
				new[]
				{
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						((FunctionId)GroupBuilder.NoFunctionId).Name,
						new[] { "None" },
						new[]
						{
							"BayFPPage.ExternalControl.None",
							FunctionGroup.BlankFunctionGroupId.Name
						},
						new FunctionGroupSpecifier[]
						{
							null,
							FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(FunctionGroup.BlankFunctionGroupId),
						},
						isDefaultSelected: true
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectBayFunctionPanelGenericOscPage",
						new[] { "GenericOsc" },
						new[]
						{
							"BayFPPage.ExternalControl.GenericOsc",
							"BayParamPage.ExternalControl.GenericOsc"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectBayFunctionPanelLisaPage",
						new[] { "Lisa" },
						new[]
						{
							"BayFPPage.ExternalControl.Lisa",
							"BayParamPage.ExternalControl.Lisa"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectBayFunctionPanelSpacemapPage",
						new[] { "SpaceMap" },
						new[]
						{
							"BayFPPage.ExternalControl.Spacemap",
							"BayParamPage.ExternalControl.Spacemap"
						}
					),
					new RadioGroupSelectionFunctions.FunctionDetails
					(
						"SelectBayFunctionPanelDbSoundscapePage",
						new[] { "DbSoundscape" },
						new[]
						{
							"BayFPPage.ExternalControl.DbSoundscape",
							"BayParamPage.ExternalControl.DbSoundscape"
						}
					)
				}
			);
		}
	}
}
