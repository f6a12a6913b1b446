/*
 * Builds the compact ping-pong delay view model. The constructor creates ten child view models and
 * registers them with AddChildren, and LoadInScope later binds them to an AssignerScope. Five
 * value displays are loaded one by one with a control name and a label name, and then each gets
 * the units-styling flag given at construction. The other five controls are built together in one
 * BuildAssignerControls call keyed by control name. LoadInScope reads every property directly, so
 * it depends on the constructor having created each child.
 */
#region Using Directives

using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

#endregion // Using Directives

namespace PRIRORA.Effects.ViewModels.Delay.PingPongDelay
{
  public class PingPongDelaySmallScreenVm : ContainerViewModel, ILoadsInAssignerScope
  {
    #region Private Fields
    /// <summary>
    /// Set once by the constructor and read only in LoadInScope, where it becomes
    /// InputTextIncludesUnits on all five display strings.
    /// </summary>
    private bool _valueAndUnitsTextStyledTogether;
    #endregion // Private Fields

    #region Constructors
    public PingPongDelaySmallScreenVm(bool valueAndUnitsTextStyledTogether = true)
    {
      _valueAndUnitsTextStyledTogether = valueAndUnitsTextStyledTogether;
      // Each property is assigned inside the AddChildren argument list, so the instances
      // registered as children are the same ones that LoadInScope later uses.
      AddChildren(Mix = new DisplayStringAndRealValueViewModel(),
        DelayTime = new DisplayStringAndRealValueViewModel(),
        DelayTimeOffset = new DisplayStringAndRealValueViewModel(),
        Feedback = new DisplayStringAndRealValueViewModel(),
        Width = new DisplayStringAndRealValueViewModel(),
        LrFlip = new LedSwitchAssignerControlViewModel(),
        Tempo = new TempoButtonViewModel(),
        TempoLink = new LedSwitchAssignerControlViewModel(),
        BPM = new BPMViewModel(),
        NoteValue = new EnumValueAssignerControlViewModel()
      );
    }

    /// <summary>
    /// Chains to the flag constructor with true, which matches that constructor's default, so both
    /// ways of creating the class leave the flag true.
    /// </summary>
    public PingPongDelaySmallScreenVm() : this(true) { }
    #endregion // Constructors

    #region Public Properties
    public DisplayStringAndRealValueViewModel Mix { get; private set; }
    public DisplayStringAndRealValueViewModel DelayTime { get; private set; }
    public DisplayStringAndRealValueViewModel DelayTimeOffset { get; private set; }
    public DisplayStringAndRealValueViewModel Feedback { get; private set; }
    public DisplayStringAndRealValueViewModel Width { get; private set; }
    public LedSwitchAssignerControlViewModel LrFlip { get; private set; }
    public TempoButtonViewModel Tempo { get; private set; }
    public LedSwitchAssignerControlViewModel TempoLink { get; private set; }
    public BPMViewModel BPM { get; private set; }
    public EnumValueAssignerControlViewModel NoteValue { get; private set; }
    /// <summary>
    /// A fixed relative image path. The doubled backslashes are C# escapes and give single
    /// backslash separators.
    /// </summary>
    public string PingPongDelayImage { get { return "Delay\\PingPong\\PPDel_57.png"; } }
    #endregion // Public Properties

    #region ILoadsInAssignerScope Members

    public void LoadInScope(AssignerScope assignerScope)
    {
      Mix.LoadInScope(assignerScope, "Mix", "MixLabel");
      DelayTime.LoadInScope(assignerScope, "DelayTime", "DelayTimeLabel");
      DelayTimeOffset.LoadInScope(assignerScope, "DelayTimeOffset", "DelayTimeOffsetLabel");
      Feedback.LoadInScope(assignerScope, "Feedback", "FeedbackLabel");
      Width.LoadInScope(assignerScope, "Width", "WidthLabel");

      // This runs after all five loads above, and every display string is given the same stored
      // flag.
      Mix.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
      DelayTime.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
      DelayTimeOffset.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
      Feedback.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;
      Width.DisplayString.InputTextIncludesUnits = _valueAndUnitsTextStyledTogether;

      // Each dictionary key is a control instance, and its value is the name passed to the scope
      // exactly as written, so the name is "LRFlip" even though the property is LrFlip.
      assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
        {
          { LrFlip, "LRFlip" },
          { Tempo, "Tempo" },
          { TempoLink, "TempoLink" },
          { BPM, "BPM" },
          { NoteValue, "NoteValue" },
        });
    }
    #endregion
  } // End class PingPongDelaySmallScreenVm
} // End namespace PRIRORA.Effects.ViewModels.Delay.PingPongDelay
