/*
 * Builds the assigner control group for a parametric EQ effects rack on the tablet, naming each
 * control from the tablet instance prefix and the rack's band count. The main group holds the
 * per-band, filter and display controls. A nested page group holds four slot controls that
 * represent one page of bands at a time.
 */
using PRIRORA.UtilsLib;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerNetworked;
using PRIRORA.ChannelView.ViewModels.Live;
using PRIRORA.CmdInterp;
using PRIRORA.Effects.ViewModels;
using PRIRORA.MeterDataReceiverLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.TabletBridge;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public partial class TabletEffectsGroups : GroupBuilder
	{
		static ControlGroup BuildParametricEqControlGroup(ControlGroupSpecifier groupSpec, EffectsRackType type, string tabletInstancePrefix)
		{
			// Any rack type other than Parametric6EQ is treated as a ten-band rack.
			int nBands = type == EffectsRackType.Parametric6EQ ? 6 : 10;
			// Two bands go to the high- and low-pass filters, which leaves the parametric bands: 6
			// bands give 4, and 10 give 8.
			int nPagedBands = nBands - 2;
			int nPages = nPagedBands / 4;
			string baseName = tabletInstancePrefix + "FxParametric" + nBands.ToString() + "EQ";
			ControlGroup cg = new ControlGroup(groupSpec.ToControlGroupId(baseName));
			// Page buttons appear only when the paged bands span more than one page of four. Eight
			// paged bands give two pages, while four give one page and skip the buttons. Exactly
			// two buttons are added whatever the page count is.
			if(nPages > 1)
			{
				cg.AddControl(baseName + ".SelectPage1");
				cg.AddControl(baseName + ".SelectPage2");
			}
			cg.AddControl(baseName + ".EQInLed");
			cg.AddControl(baseName + ".FilterInLed");
			cg.AddControl(baseName + ".DisplayHPFGraph");
			cg.AddControl(baseName + ".DisplayLPFGraph");
			for(int i = 1; i <= nPagedBands; ++i)
			{
				cg.AddControl(baseName + ".DisplayBand" + i.ToString() + "Graph");
			}
			for(int i = 1; i <= nPagedBands; ++i)
			{
				// Some controls share one name and are told apart by the index argument, while
				// others carry the band number in the name itself.
				cg.AddControl(baseName + ".BandSelect" + i.ToString())
                    .AddControl(baseName + ".BandFrequency", index: i)
                    .AddControl(baseName + ".BandFreqDisplay", index: i)
                    .AddControl(baseName + ".BandGain", index: i)
                    .AddControl(baseName + ".BandGainDisplay", index: i)
                    .AddControl(baseName + ".BandQ", index: i)
                    .AddControl(baseName + ".BandQDisplay", index: i)
                    .AddControl(baseName + ".BandIn" + i.ToString());
			}
			cg.AddControl(baseName + ".HPFSelect")
				.AddControl(baseName + ".HPFFrequency")
				.AddControl(baseName + ".HPFIn")
				.AddControl(baseName + ".LPFSelect")
				.AddControl(baseName + ".LPFFrequency")
				.AddControl(baseName + ".LPFIn")
				.AddControl(baseName + ".HPFDisplay")
				.AddControl(baseName + ".LPFDisplay")
				.AddControl(baseName + ".HP6db")
				.AddControl(baseName + ".HP12db")
				.AddControl(baseName + ".LP6db")
				.AddControl(baseName + ".LP12db");

			//gather up paged controls
			ControlGroup cgPaged = new ControlGroup(groupSpec.ToControlGroupId(baseName + ".Page"));
			// The page group is nested in the main group before it is filled, so it is reached
			// only through the returned group.
			cg.AddControlGroup(cgPaged);

			//page thumb-y-ness
			cgPaged.AddControl(baseName + ".B1ThumbSelected")
				.AddControl(baseName + ".B2ThumbSelected")
				.AddControl(baseName + ".B3ThumbSelected")
				.AddControl(baseName + ".B4ThumbSelected");

			// Four slots match the page size of four that nPages is computed from.
			for(int i = 1; i <= 4; ++i)
			{
				cgPaged.AddControl(baseName + ".PagedSelect" + i.ToString())
					.AddControl(baseName + ".PagedFrequency", index: i)
					.AddControl(baseName + ".PagedFreqDisplay", index: i)
					.AddControl(baseName + ".PagedGain", index: i)
					.AddControl(baseName + ".PagedGainDisplay", index: i)
					.AddControl(baseName + ".PagedQ", index: i)
					.AddControl(baseName + ".PagedQDisplay", index: i)
					.AddControl(baseName + ".PagedIn" + i.ToString());
			}
			for(int i = 1; i <= 4; ++i)
			{
				cgPaged.AddControl(baseName + ".PagedB" + i.ToString() + "Type1")
					.AddControl(baseName + ".PagedB" + i.ToString() + "Type2")
					.AddControl(baseName + ".PagedB" + i.ToString() + "Type3")
					.AddControl(baseName + ".PagedB" + i.ToString() + "FilterType");
			}
			return cg;
		}
	}
}
