/*
 * Builds the full ping-pong delay view model, whose effect type is always PingPongDelay. The
 * constructor creates ten assigner controls and registers them as children through AddChildren,
 * assigning each property in the same call. LoadInScope then hands all ten to the scope in a
 * single BuildAssignerControls call, keyed by instance and paired with a control name, so it must
 * run after construction.
 */
#region Using Directives

using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

#endregion // Using Directives

namespace PRIRORA.Effects.ViewModels.Delay.PingPongDelay
{
  public class PingPongDelayViewModel : ContainerViewModel, ILoadsInAssignerScope
  {

    #region Constructors
    public PingPongDelayViewModel()
    {
      AddChildren(Mix = new SelectableRealAssignerControlData(),
        DelayTime = new SelectableRealAssignerControlData(),
        DelayTimeOffset = new SelectableRealAssignerControlData(),
        Feedback = new SelectableRealAssignerControlData(),
        Width = new SelectableRealAssignerControlData(),
        LRFlip = new LedSwitchAssignerControlViewModel(),
        Tempo = new TempoButtonViewModel(),
        BPM = new BPMViewModel(),
        NoteValue = new EnumValueAssignerControlViewModel(),
        TempoLink = new LedSwitchAssignerControlViewModel());
    }
    #endregion // Constructors

    #region Public Properties
    /// <summary>
    /// Fixed to PingPongDelay, whereas SimpleDelayViewModel takes its effect type from its
    /// constructor.
    /// </summary>
    public EffectsRackType EffectType { get { return EffectsRackType.PingPongDelay; } }
    public SelectableRealAssignerControlData Mix { get; private set; }
    public SelectableRealAssignerControlData DelayTime { get; private set; }
    public SelectableRealAssignerControlData DelayTimeOffset { get; private set; }
    public SelectableRealAssignerControlData Feedback { get; private set; }
    public SelectableRealAssignerControlData Width { get; private set; }
    public LedSwitchAssignerControlViewModel LRFlip { get; private set; }
    public TempoButtonViewModel Tempo { get; private set; }
    public BPMViewModel BPM { get; private set; }
    public EnumValueAssignerControlViewModel NoteValue { get; private set; }
    public LedSwitchAssignerControlViewModel TempoLink { get; private set; }
    #endregion // Public Properties

    #region ILoadsInAssignerScope Members

    public void LoadInScope(AssignerScope assignerScope)
    {
      // All ten controls go into one dictionary, and each distinct instance is a separate key
      // paired with one name. The names are passed to the scope as written, for example "LRFlip"
      // for the LRFlip switch.
      assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
        { { Mix, "Mix" },
          { DelayTime, "DelayTime" },
          { DelayTimeOffset, "DelayTimeOffset" },
          { Feedback, "Feedback" },
          { Width, "Width" },
          { LRFlip, "LRFlip" },
          { Tempo, "Tempo" },
          { BPM, "BPM" },
          { NoteValue, "NoteValue" },
          { TempoLink, "TempoLink" },
        });

    }
    #endregion
  } //End class PingPongDelayViewModel
} // End namespace PRIRORA.Effects.ViewModels.Delay.PingPongDelay
