/*
 * Builds the assigner layout for several tablet effects: the auto-gain racks in four to
 * twenty-four slot sizes, the auto-pan and the bass amp. Control groups list the tablet's
 * on-screen control ids under a prefix built from the tablet instance. Function groups list, in a
 * matching order, the audio-server functions those controls drive. The auto-gain builder derives
 * slot and page counts from the rack type and pads fixed-size rows with placeholders where slots
 * run out. For multi-page racks it also prepares page buttons that name each page's panel group.
 * The builders are static and read no shared fields, so their call order does not matter.
 */
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using NetTypes = PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using System.Collections.Generic;
using System.Globalization;
using System;


namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public partial class TabletEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// The layout has a fixed shape so positions stay stable across rack sizes: an 8-entry
		/// control block, then, per page, 12 rows of 6 entries.
		/// </summary>
		private static FunctionGroup BuildAutoGainFunctionGroup(FunctionGroupSpecifier groupSpec, EffectsRackType type)
		{
			// Slot count by rack size; any other rack type yields 0, which gives no pages, no
			// panel groups and a control block padded with placeholders.
			var numSlots = 
				type == EffectsRackType.AutoGain4 ? 4 :
				type == EffectsRackType.AutoGain8 ? 8 :
				type == EffectsRackType.AutoGain12 ? 12 :
				type == EffectsRackType.AutoGain16 ? 16 :
				type == EffectsRackType.AutoGain24 ? 24 :
				0;
			// Ceiling division by the 12 rows a page holds: 4, 8 and 12 slots give 1 page, while
			// 16 and 24 give 2 (16 / 12 = 1, remainder 4, so 1 + 1).
			var numPages = (numSlots / 12) + ((numSlots % 12) > 0 ? 1 : 0);

			// Only the outer group carries a visibility key, named after the rack type; the nested
			// groups pass null.
			var fxGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + type.ToString() + "Functions"), type, type.ToString() + ".Visible");
			var controlFxGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId(type.ToString() + ".ControlFunctions"), type, null);
			fxGroup.AddFunctionGroup(controlFxGroup);
			// PostGain fills two consecutive positions, as Attack and Release do below, the same
			// doubling the bass-amp and auto-pan groups use for a knob and its label or display.
			controlFxGroup.AddFunction(type.ToString() + "PostGain", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
						  .AddFunction(type.ToString() + "PostGain", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

			// The third and fourth positions of the control block are page selectors; a
			// single-page rack fills both with placeholders so Attack and Release stay at
			// positions five to eight.
			if (numPages == 1)
			{
				controlFxGroup.AddFunction(GroupBuilder.NoFunctionId).AddFunction(GroupBuilder.NoFunctionId);
			}
			else
			{
				// One select function per page, named Select<type>Page<n>, the same ids the page
				// buttons further down are built with.
				for (int uiPage = 1; uiPage <= numPages; uiPage++)
				{
					controlFxGroup.AddFunction("Select" + type.ToString() + "Page" + uiPage.ToString());
				}
				// Pads the selector positions up to two: with 2 pages this runs zero times, and
				// with 0 pages (an unknown rack type, which lands in this branch) it adds two
				// placeholders.
				for (int uiPage = numPages; uiPage < 2; uiPage++)
				{
					controlFxGroup.AddFunction(GroupBuilder.NoFunctionId);
				}
			}

			controlFxGroup.AddFunction(type.ToString() + "Attack", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
						  .AddFunction(type.ToString() + "Attack", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
						  .AddFunction(type.ToString() + "Release", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
						  .AddFunction(type.ToString() + "Release", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
		
			// Each page gets its own panel group named <type>.PanelFunctions.<n>; for AutoGain24,
			// page 2 covers slots 13 to 24.
			for (int uiPage = 1; uiPage <= numPages; uiPage++)
			{
				var panelFxGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId(type.ToString() + ".PanelFunctions." + uiPage.ToString()), type, null);

				// Only page 1's group is attached to the outer group, under the slot name
				// PanelFunctions; the page buttons built below name every page's group, page 1
				// included.
				if (uiPage == 1)
				{
					fxGroup.AddFunctionGroup(panelFxGroup, "PanelFunctions");
				}

				// Every page always has 12 rows, so a row's position never depends on the rack
				// size.
				for (int uiItem = 0; uiItem < 12; uiItem++)
				{
					// Zero-based slot index: row 3 of page 2 gives 3 + 12 = 15, shown on the
					// tablet as 16.
					var itemIndex = uiItem + (uiPage - 1) * 12;
					if (itemIndex < numSlots)
					{					
						// A row is six entries: a display labelled with the one-based slot number
						// in invariant culture, the meter, PreGain twice, channel in and channel
						// mute. Unlike the control block, these pass itemIndex, so each row refers
						// to its own slot.
						panelFxGroup.AddFunction(CommonFunctionStore.GetDisplayFunctionId((itemIndex + 1).ToString(CultureInfo.InvariantCulture), LedColourType.NotSet, null))
									.AddFunction(type.ToString() + "Meter", AssignerRegularity.PerConsole, 0, itemIndex, AssignerFunctionLocation.AudioServer)
									.AddFunction(type.ToString() + "PreGain", AssignerRegularity.PerConsole, 0, itemIndex, AssignerFunctionLocation.AudioServer)
									.AddFunction(type.ToString() + "PreGain", AssignerRegularity.PerConsole, 0, itemIndex, AssignerFunctionLocation.AudioServer)
									.AddFunction(type.ToString() + "ChannelIn", AssignerRegularity.PerConsole, 0, itemIndex, AssignerFunctionLocation.AudioServer)
									.AddFunction(type.ToString() + "ChannelMute", AssignerRegularity.PerConsole, 0, itemIndex, AssignerFunctionLocation.AudioServer);
					}
					else
					{
						// Slots past the rack size still take six placeholder entries. For
						// AutoGain16, indices 16 to 23 (rows 5 to 12 of page 2) are blank.
						panelFxGroup.AddFunction(GroupBuilder.NoFunctionId)
									.AddFunction(GroupBuilder.NoFunctionId)
									.AddFunction(GroupBuilder.NoFunctionId)
									.AddFunction(GroupBuilder.NoFunctionId)
									.AddFunction(GroupBuilder.NoFunctionId)
									.AddFunction(GroupBuilder.NoFunctionId);
					}
				}
			}

			// group to select the current panel
			// and the button labels for each panel
			if (numPages > 1)
			{
				// One button per page, holding its select function id, a label of the page number
				// and the name of the panel group it stands for.
				var buttonLabels = new List<RadioGroupSelectionFunctions.FunctionDetails>();
				for (int uiPage = 1; uiPage <= numPages; uiPage++)
				{
					buttonLabels.Add(new RadioGroupSelectionFunctions.FunctionDetails(
						"Select" + type.ToString() + "Page" + uiPage.ToString(),
						new [] { uiPage.ToString(CultureInfo.InvariantCulture) }, 
						type.ToString() + ".PanelFunctions." + uiPage.ToString()));
				}
				// Takes the outer group's id name and the PanelFunctions slot name that page 1 was
				// attached under, along with the buttons, with the LED colour left unset.
				var fxRadioGroup = new RadioGroupSelectionFunctions(
					groupSpec.Regularity,
					groupSpec.Regular,
					groupSpec.Index,
					fxGroup.Id.Name,
					"PanelFunctions",
					new[] {groupSpec},
					buttonLabels.ToArray(),
					LedColourType.NotSet
				);
			}

			return fxGroup;
		}

		/// <summary>
		/// Lists 23 auto-pan tablet controls. Their order matches the 23 entries of
		/// BuildAutoPanFunctionGroup position by position, so the two lists stay aligned only if a
		/// change is made in both.
		/// </summary>
		private static ControlGroup BuildAutoPanControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			// The caller's tablet prefix is prepended to every control id and the group id, so
			// tablets given different prefixes get distinct ids.
			var instancePrefix = tabletInstancePrefix + "FxAutoPan";
			var controlGroup = new ControlGroup(groupSpec.ToControlGroupId(instancePrefix))
				.AddControl(instancePrefix + ".Offset")
				.AddControl(instancePrefix + ".OffsetLabel")
				.AddControl(instancePrefix + ".Width")
				.AddControl(instancePrefix + ".WidthLabel")
				.AddControl(instancePrefix + ".Rate")
				.AddControl(instancePrefix + ".RateLabel")
				.AddControl(instancePrefix + ".Sin")
				.AddControl(instancePrefix + ".Tri")
				.AddControl(instancePrefix + ".SwLeftRight")
				.AddControl(instancePrefix + ".SwRightLeft")
				.AddControl(instancePrefix + ".ResetL")
				.AddControl(instancePrefix + ".ResetCenterL")
				.AddControl(instancePrefix + ".ResetCenterR")
				.AddControl(instancePrefix + ".ResetR")
				.AddControl(instancePrefix + ".Steps")
				.AddControl(instancePrefix + ".StepsLabel")
				.AddControl(instancePrefix + ".Smoothing")
				.AddControl(instancePrefix + ".SmoothingLabel")
				.AddControl(instancePrefix + ".BPM")
				.AddControl(instancePrefix + ".NoteValue")
				.AddControl(instancePrefix + ".TempoLink")
				.AddControl(instancePrefix + ".DelayTimeTempo")
				.AddControl(instancePrefix + ".Meter");
			return controlGroup;
		}

		private static FunctionGroup BuildAutoPanFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			// Knob-and-label pairs take a function twice, while the four shape and four reset
			// buttons take one each. AutoPanDelayTime appears at positions 19 and 22, lining up
			// with the BPM and DelayTimeTempo controls, and AutoPanDspDelayTime lines up with Rate
			// and RateLabel.
			var functionGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxAutoPan"), EffectsRackType.AutoPan, null)
				.AddFunction("AutoPanOffset", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanOffset", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanWidth", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanWidth", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanDspDelayTime", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanDspDelayTime", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanLfoShapeSin", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanLfoShapeTri", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanLfoShapeSwLR", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanLfoShapeSwRL", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanResetL", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanResetCL", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanResetCR", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanResetR", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanSteps", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanSteps", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanSmoothing", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanSmoothing", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanDelayTime", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanNoteValue", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanTempoLink", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanDelayTime", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("AutoPanMeter", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
			return functionGroup;
		}

		/// <summary>
		/// Fourteen controls, each knob followed by its display, indexed 0 to 13 as marked.
		/// </summary>
		private static ControlGroup BuildBassAmpControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
		{
			var instancePrefix = tabletInstancePrefix + "FxBassAmp";
			var controlGroup = new ControlGroup(groupSpec.ToControlGroupId(instancePrefix))
				.AddControl(instancePrefix + ".Drive"       ) // 0
				.AddControl(instancePrefix + ".DriveDisplay") // 1
				.AddControl(instancePrefix + ".Presence"    ) // 2
				.AddControl(instancePrefix + ".PresenceDisplay") // 3
				.AddControl(instancePrefix + ".Blend") // 4
				.AddControl(instancePrefix + ".BlendDisplay") // 5
				.AddControl(instancePrefix + ".Bass"        ) // 6
				.AddControl(instancePrefix + ".BassDisplay" ) // 7
				.AddControl(instancePrefix + ".Mid"     ) // 8
				.AddControl(instancePrefix + ".MidDisplay") // 9
				.AddControl(instancePrefix + ".Treble"     ) // 10
				.AddControl(instancePrefix + ".TrebleDisplay") // 11
				.AddControl(instancePrefix + ".PostGain"       ) // 12
				.AddControl(instancePrefix + ".PostGainDisplay"); // 13
			return controlGroup;
		}

		private static FunctionGroup BuildBassAmpFunctionGroup(FunctionGroupSpecifier groupSpec)
		{
			// Each function is listed twice so that entries 0 to 13 line up with the
			// knob-and-display pairs of BuildBassAmpControlGroup.
			var functionGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxBassAmpFunctions"), EffectsRackType.BassAmp, null)
				.AddFunction("BassAmpDrive", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpDrive", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpPresence", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpPresence", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpBlend", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpBlend", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpBass", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpBass", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpMid", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpMid", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpTreble", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpTreble", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpPostGain", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer)
				.AddFunction("BassAmpPostGain", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
			return functionGroup;
		}
	}
}
