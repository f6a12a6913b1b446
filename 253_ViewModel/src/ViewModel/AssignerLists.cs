/*
 * Declares two fixed static lists of network enum values. One holds assigner regularities whose
 * names all begin with FXDSP, and the other holds automation sections for common FX knobs and
 * buttons. Both are filled by their initializers when the type is first used.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
	/// <summary>
	/// Has only static members and is internal, so it is visible only inside its own assembly.
	/// </summary>
	internal class AssignerLists
	{
		/// <summary>
		/// 61 entries in declaration order: 44 one-knob color values, grouped by effect, mix, bank,
		/// global, selected, host 1 and host 2 in 1–4 and 5–8 style ranges, followed by 17 other
		/// FXDSP values; Contains on this list scans the entries one by one.
		/// </summary>
		public static readonly List<AssignerRegularity> HIGH_EffectColors = new List<AssignerRegularity>
		{
			AssignerRegularity.FXDSPOneKnobColorEffectSends1To4,
			AssignerRegularity.FXDSPOneKnobColorEffectSends5To8,
			AssignerRegularity.FXDSPOneKnobColorEffectReceives1To4,
			AssignerRegularity.FXDSPOneKnobColorEffectReceives5To8,
			AssignerRegularity.FXDSPOneKnobColorEffectSends9To12,
			AssignerRegularity.FXDSPOneKnobColorEffectSends13To16,
			AssignerRegularity.FXDSPOneKnobColorEffectReceives9To12,
			AssignerRegularity.FXDSPOneKnobColorEffectReceives13To16,
			AssignerRegularity.FXDSPOneKnobColorMixInputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorMixOutputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorMixInputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorMixOutputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorBankEffectSends1To4,
			AssignerRegularity.FXDSPOneKnobColorBankEffectReceives1To4,
			AssignerRegularity.FXDSPOneKnobColorBankEffectSends5To8,
			AssignerRegularity.FXDSPOneKnobColorBankEffectReceives5To8,
			AssignerRegularity.FXDSPOneKnobColorBankMixInputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorBankMixOutputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorBankMixInputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorBankMixOutputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorGlobalEffectSends1To4,
			AssignerRegularity.FXDSPOneKnobColorGlobalEffectReceives1To4,
			AssignerRegularity.FXDSPOneKnobColorGlobalEffectSends5To8,
			AssignerRegularity.FXDSPOneKnobColorGlobalEffectReceives5To8,
			AssignerRegularity.FXDSPOneKnobColorGlobalMixInputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorGlobalMixOutputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorGlobalMixInputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorGlobalMixOutputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorSelectedEffectSends1To4,
			AssignerRegularity.FXDSPOneKnobColorSelectedEffectReceives1To4,
			AssignerRegularity.FXDSPOneKnobColorSelectedEffectSends5To8,
			AssignerRegularity.FXDSPOneKnobColorSelectedEffectReceives5To8,
			AssignerRegularity.FXDSPOneKnobColorSelectedMixInputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorSelectedMixOutputSends1To4,
			AssignerRegularity.FXDSPOneKnobColorSelectedMixInputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorSelectedMixOutputSends5To8,
			AssignerRegularity.FXDSPOneKnobColorHost1EffectSends1To4,
			AssignerRegularity.FXDSPOneKnobColorHost1EffectReceives1To4,
			AssignerRegularity.FXDSPOneKnobColorHost1EffectSends5To8,
			AssignerRegularity.FXDSPOneKnobColorHost1EffectReceives5To8,
			AssignerRegularity.FXDSPOneKnobColorHost2EffectSends1To4,
			AssignerRegularity.FXDSPOneKnobColorHost2EffectReceives1To4,
			AssignerRegularity.FXDSPOneKnobColorHost2EffectSends5To8,
			AssignerRegularity.FXDSPOneKnobColorHost2EffectReceives5To8,
			AssignerRegularity.FXDSPMasterNormalView,
			AssignerRegularity.FXDSPMasterSpecialView,
			AssignerRegularity.FXDSPFXBUSDefer,
			AssignerRegularity.FXDSPFXBUSDeferComp,
			AssignerRegularity.FXDSPEffectInAll,
			AssignerRegularity.FXDSPClearLowCut,
			AssignerRegularity.FXDSPEasyToneLowCut,
			AssignerRegularity.FXDSPMixSelect4,
			AssignerRegularity.FXDSPMixSelect8,
			AssignerRegularity.FXDSPMixSelect16,
			AssignerRegularity.FXDSPMixSelect24,
			AssignerRegularity.FXDSPMixSelect32,
			AssignerRegularity.FXDSPChannelEffectDownKnob1Busses1To8,
			AssignerRegularity.FXDSPChannelEffectDownKnob1Busses9To16,
			AssignerRegularity.FXDSPChannelEffectDownKnob2,
			AssignerRegularity.FXDSPChannelEffectUp,
			AssignerRegularity.FXDSPChannelEffectColor
		};

		/// <summary>
		/// 47 entries: knobs 0 to 15, then buttons 0 to 30, each run in ascending order.
		/// </summary>
		public static readonly List<AutoSection> highSections = new List<AutoSection>
		{
			AutoSection.Fx_FXCommonKnob0,
			AutoSection.Fx_FXCommonKnob1,
			AutoSection.Fx_FXCommonKnob2,
			AutoSection.Fx_FXCommonKnob3,
			AutoSection.Fx_FXCommonKnob4,
			AutoSection.Fx_FXCommonKnob5,
			AutoSection.Fx_FXCommonKnob6,
			AutoSection.Fx_FXCommonKnob7,
			AutoSection.Fx_FXCommonKnob8,
			AutoSection.Fx_FXCommonKnob9,
			AutoSection.Fx_FXCommonKnob10,
			AutoSection.Fx_FXCommonKnob11,
			AutoSection.Fx_FXCommonKnob12,
			AutoSection.Fx_FXCommonKnob13,
			AutoSection.Fx_FXCommonKnob14,
			AutoSection.Fx_FXCommonKnob15,
			AutoSection.Fx_FXCommonButton0,
			AutoSection.Fx_FXCommonButton1,
			AutoSection.Fx_FXCommonButton2,
			AutoSection.Fx_FXCommonButton3,
			AutoSection.Fx_FXCommonButton4,
			AutoSection.Fx_FXCommonButton5,
			AutoSection.Fx_FXCommonButton6,
			AutoSection.Fx_FXCommonButton7,
			AutoSection.Fx_FXCommonButton8,
			AutoSection.Fx_FXCommonButton9,
			AutoSection.Fx_FXCommonButton10,
			AutoSection.Fx_FXCommonButton11,
			AutoSection.Fx_FXCommonButton12,
			AutoSection.Fx_FXCommonButton13,
			AutoSection.Fx_FXCommonButton14,
			AutoSection.Fx_FXCommonButton15,
			AutoSection.Fx_FXCommonButton16,
			AutoSection.Fx_FXCommonButton17,
			AutoSection.Fx_FXCommonButton18,
			AutoSection.Fx_FXCommonButton19,
			AutoSection.Fx_FXCommonButton20,
			AutoSection.Fx_FXCommonButton21,
			AutoSection.Fx_FXCommonButton22,
			AutoSection.Fx_FXCommonButton23,
			AutoSection.Fx_FXCommonButton24,
			AutoSection.Fx_FXCommonButton25,
			AutoSection.Fx_FXCommonButton26,
			AutoSection.Fx_FXCommonButton27,
			AutoSection.Fx_FXCommonButton28,
			AutoSection.Fx_FXCommonButton29,
			AutoSection.Fx_FXCommonButton30
		};
	}
}
