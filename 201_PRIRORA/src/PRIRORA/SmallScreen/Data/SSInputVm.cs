/*
 * View model for a small-screen input panel whose child controls are bound to named assigner
 * controls. The constructor creates every child and registers it through AddChildren, and
 * PanelSelect is placed in SelectableViewControls under the key "InputSelected". Load must run
 * after construction, because it reads the children that the constructor assigns. Inside a single
 * AssignerScope, Load lets the two composite children load themselves, then builds the remaining
 * controls under three naming groups: the "ChannelInput." prefix, no prefix, and the
 * "SoloChanInput." prefix.
 */
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.SmallScreen.Data;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.TempestUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Data
{
  public class SSInputVm : SelectablePanelViewModel
  {
    /// <summary>
    /// Not passed to AddChildren. It is created inside the SelectableViewControls dictionary in the
    /// constructor, and Load does not build it.
    /// </summary>
    public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }

    /// <summary>
    /// This and TalkbackInputs take a name prefix in their constructor and are loaded through
    /// scope.Load, instead of being bound by name in BuildAssignerControls.
    /// </summary>
    public ChannelNetIoInputViewModel ChannelNetIoInput { get; private set; }
    public TalkbackInputsViewModel TalkbackInputs { get; private set; }
    public LedSwitchAssignerControlViewModel PreTrimSoloA { get; private set; }
    public LedSwitchAssignerControlViewModel PhantomPower { get; private set; }
    public LedSwitchAssignerControlViewModel Pad { get; private set; }
    public LedSwitchAssignerControlViewModel PreTrimSoloB { get; private set; }
    public RealAssignerControlViewModel Balance { get; private set; }
    public LabelDisplayViewModel BalanceDisplay { get; private set; }
    public LedSwitchAssignerControlViewModel MonoLeft { get; private set; }
    public LedSwitchAssignerControlViewModel MonoRight { get; private set; }
    public LedSwitchAssignerControlViewModel MonoLeftAndRight { get; private set; }
    public LedSwitchAssignerControlViewModel LeftRightReverse { get; private set; }
    public LedSwitchAssignerControlViewModel Attention { get; private set; }
    public LedSwitchAssignerControlViewModel AttentionClearAll { get; private set; }
    public LedSwitchAssignerControlViewModel GainShare { get; private set; }
    public LedSwitchAssignerControlViewModel Polarity { get; private set; }
    public LedSwitchAssignerControlViewModel TrimSolo { get; private set; }
    public LedSwitchAssignerControlViewModel SourceAIn { get; private set; }
    public LedSwitchAssignerControlViewModel SourceBIn { get; private set; }
    public LedSwitchAssignerControlViewModel SoloChanVisible { get; private set; }
    /// <summary>
    /// Bound in Load to "Polarity" and "TrimSolo" under the "SoloChanInput." prefix. The same short
    /// names are used for Polarity and TrimSolo under "ChannelInput.", so each pair is kept as
    /// separate controls.
    /// </summary>
    public LedSwitchAssignerControlViewModel SoloChanPolarity { get; private set; }
    public LedSwitchAssignerControlViewModel SoloChanTrimSolo { get; private set; }
    public LedSwitchAssignerControlViewModel TBVisible { get; private set; }
    public LedSwitchAssignerControlViewModel SelExt1 { get; private set; }
    public LedSwitchAssignerControlViewModel SelExt2 { get; private set; }
    public LedSwitchAssignerControlViewModel SelExt3 { get; private set; }
    public LedSwitchAssignerControlViewModel SelExt4 { get; private set; }
    public LedSwitchAssignerControlViewModel SelExt5 { get; private set; }
    public LedSwitchAssignerControlViewModel SelExt6 { get; private set; }
    public RealAssignerControlViewModel Trim { get; private set; }
    public LabelDisplayViewModel TrimDisplay { get; private set; }
    public LedSwitchAssignerControlViewModel ExtInputSelect { get; private set; }
    public LedSwitchAssignerControlViewModel DirectInputSum { get; private set; }
    public LedSwitchAssignerControlViewModel DefaultInputSelect { get; private set; }

    public SSInputVm()
    {
      // Load copies this value into the scope's Regularity, so it must be set before Load is
      // called.
      m_rootRegularity = AssignerRegularity.PerConsole;
      // Each property is assigned inside the argument list, so it is non-null as soon as the
      // constructor returns. Load relies on this, since it uses every one of these instances as a
      // dictionary key.
      AddChildren(
        ChannelNetIoInput = new ChannelNetIoInputViewModel("ChannelInput."),
        TalkbackInputs = new TalkbackInputsViewModel("TalkbackInput."),
        PreTrimSoloA = new LedSwitchAssignerControlViewModel(),
        PhantomPower = new LedSwitchAssignerControlViewModel(),
        Pad = new LedSwitchAssignerControlViewModel(),
        PreTrimSoloB = new LedSwitchAssignerControlViewModel(),
        Balance = new RealAssignerControlViewModel(),
        BalanceDisplay = new LabelDisplayViewModel(),
        MonoLeft = new LedSwitchAssignerControlViewModel(),
        MonoRight = new LedSwitchAssignerControlViewModel(),
        MonoLeftAndRight = new LedSwitchAssignerControlViewModel(),
        LeftRightReverse = new LedSwitchAssignerControlViewModel(),
        Attention = new LedSwitchAssignerControlViewModel(),
        AttentionClearAll = new LedSwitchAssignerControlViewModel(),
        GainShare = new LedSwitchAssignerControlViewModel(),
        Polarity = new LedSwitchAssignerControlViewModel(),
        TrimSolo = new LedSwitchAssignerControlViewModel(),
        SourceAIn = new LedSwitchAssignerControlViewModel(),
        SourceBIn = new LedSwitchAssignerControlViewModel(),
        SoloChanVisible = new LedSwitchAssignerControlViewModel(),
        SoloChanPolarity = new LedSwitchAssignerControlViewModel(),
        SoloChanTrimSolo = new LedSwitchAssignerControlViewModel(),
        TBVisible = new LedSwitchAssignerControlViewModel(),
        SelExt1 = new LedSwitchAssignerControlViewModel(),
        SelExt2 = new LedSwitchAssignerControlViewModel(),
        SelExt3 = new LedSwitchAssignerControlViewModel(),
        SelExt4 = new LedSwitchAssignerControlViewModel(),
        SelExt5 = new LedSwitchAssignerControlViewModel(),
        SelExt6 = new LedSwitchAssignerControlViewModel(),
        Trim = new RealAssignerControlViewModel(),
        TrimDisplay = new LabelDisplayViewModel(),
        ExtInputSelect = new LedSwitchAssignerControlViewModel(),
        DirectInputSum = new LedSwitchAssignerControlViewModel(),
        DefaultInputSelect = new LedSwitchAssignerControlViewModel()
      );
      // PanelSelect is assigned inside the initializer, which makes the dictionary entry and the
      // property refer to the same instance.
      SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
					    {
						    { "InputSelected", PanelSelect = new LedSwitchAssignerControlViewModel() }
					    };
    }

    public override void Load()
    {
      // The base class loads before this class builds its own controls.
      base.Load();

      // The scope is disposed when the using block ends, so every load and build below must stay
      // inside it to share Regularity and Regular = 1.
      using (var scope = new AssignerScope
      {
        Regularity = m_rootRegularity,
        Regular = 1
      })
      {
        // Each composite child is loaded with its own one-element array, so ChannelNetIoInput is
        // handled before TalkbackInputs.
        scope.Load(new ILoadsInAssignerScope[] { ChannelNetIoInput });
        scope.Load(new ILoadsInAssignerScope[] { TalkbackInputs });
        // The prefix string matches the one given to ChannelNetIoInput's constructor. The
        // collection initializer calls Dictionary.Add, so adding a control twice would throw
        // ArgumentException before any build happens.
        scope.Extend("ChannelInput.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
        {
          { PreTrimSoloA, "PreTrimSoloA" },
          { PhantomPower, "PhantomPower" },
          { Pad, "Pad" },
          { PreTrimSoloB, "PreTrimSoloB" },
          { Balance, "Balance" },
          { BalanceDisplay, "BalanceDisplay" },
          { MonoLeft, "MonoLeft" },
          { MonoRight, "MonoRight" },
          { MonoLeftAndRight, "MonoLeftAndRight" },
          { LeftRightReverse, "LeftRightReverse" },
          { Attention, "Attention" },
          { AttentionClearAll, "AttentionClearAll" },
          { GainShare, "GainShare" },
          { Polarity, "Polarity" },
          { TrimSolo, "TrimSolo" },
          { SourceAIn, "SourceAIn" },
          { SourceBIn, "SourceBIn" }
				});
        // These are built on the unextended scope, so their names carry the "Input" part
        // themselves rather than getting it from a prefix.
        scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
        {
          { SoloChanVisible, "InputSoloChanVisible" },
          { TBVisible, "InputTBVisible" }
        });
        // The entries for SoloChanTrimSolo and SoloChanPolarity reuse the names "TrimSolo" and
        // "Polarity" from the "ChannelInput." group. Only the prefix keeps them apart, so removing
        // the Extend call would give both groups the same names.
        scope.Extend("SoloChanInput.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
        {
          { SelExt1, "SelExt1" },
          { SelExt2, "SelExt2" },
          { SelExt3, "SelExt3" },
          { SelExt4, "SelExt4" },
          { SelExt5, "SelExt5" },
          { SelExt6, "SelExt6" },
          { Trim, "Trim" },
          { TrimDisplay, "TrimDisplay" },
          { ExtInputSelect, "ExtInputSelect" },
          { DirectInputSum, "DirectInputSum" },
          { DefaultInputSelect, "DefaultInputSelect" },
          { SoloChanTrimSolo, "TrimSolo" },
          { SoloChanPolarity, "Polarity" }
				});
      }
		}
	}
}
