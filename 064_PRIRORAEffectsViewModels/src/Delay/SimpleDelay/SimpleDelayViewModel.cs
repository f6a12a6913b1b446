/*
 * Builds a delay view model whose effect type is chosen by the caller, so this one class serves
 * whatever rack type is passed in. The constructor creates eleven assigner controls, registers
 * them as children with AddChildren, and then stores the effect type. LoadInScope passes all
 * eleven to the scope in one BuildAssignerControls call, pairing each instance with a control
 * name. LoadInScope reads the properties that the constructor created, so it must follow
 * construction.
 */
#region Using Directives

using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

#endregion // Using Directives

namespace PRIRORA.Effects.ViewModels.Delay.SimpleDelay
{
  public class SimpleDelayViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    #region Constructors
    public SimpleDelayViewModel(EffectsRackType effectsRackType)
    {
      AddChildren(Bpm = new BPMViewModel(),
        NoteValue = new EnumValueAssignerControlViewModel(),
        Mix = new SelectableRealAssignerControlData(),
        DelayTime = new SelectableRealAssignerControlData(),
        Feedback = new SelectableRealAssignerControlData(),
        LowPass = new SelectableRealAssignerControlData(),
        HighPass = new SelectableRealAssignerControlData(),
        ModRate = new SelectableRealAssignerControlData(),
        ModDepth = new SelectableRealAssignerControlData(),
        DelayTimeTempo = new TempoButtonViewModel(),
        TempoLink = new LedSwitchAssignerControlViewModel());

      // The type is stored without any check, so EffectType later reports whatever EffectsRackType
      // the caller passed.
      EffectType = effectsRackType;
    }
    #endregion // Constructors

    #region Public Properties
    /// <summary>
    /// Only the constructor sets this, so it keeps the value passed in for the life of the object.
    /// </summary>
    public EffectsRackType EffectType { get; private set; }
    public BPMViewModel Bpm { get; private set; }
    public EnumValueAssignerControlViewModel NoteValue { get; private set; }
    public LedSwitchAssignerControlViewModel TempoLink { get; private set; }
    public TempoButtonViewModel DelayTimeTempo { get; private set; }

    public SelectableRealAssignerControlData Mix { get; private set; }
    public SelectableRealAssignerControlData DelayTime { get; private set; }
    public SelectableRealAssignerControlData Feedback { get; private set; }
    public SelectableRealAssignerControlData LowPass { get; private set; }
    public SelectableRealAssignerControlData HighPass { get; private set; }
    public SelectableRealAssignerControlData ModRate { get; private set; }
    public SelectableRealAssignerControlData ModDepth { get; private set; }


    #endregion // Public Properties

    #region ILoadsInAssignerScope Members

    public void LoadInScope(AssignerScope assignerScope)
    {
      // The Bpm property is registered under the name "BPM", not under its property name. The
      // scope receives the name strings as written, not the property names.
      assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
        { { Bpm, "BPM" },
          { NoteValue, "NoteValue" },
          { Mix, "Mix" },
          { DelayTime, "DelayTime" },
          { Feedback, "Feedback" },
          { LowPass, "LowPass" },
          { HighPass, "HighPass" },
          { ModRate, "ModRate" },
          { ModDepth, "ModDepth" },
          { DelayTimeTempo, "DelayTimeTempo" },
          { TempoLink, "TempoLink" },
        });
    }
    #endregion
  } //End class SimpleDelayViewModel
} // End namespace PRIRORA.Effects.ViewModels.Delay.SimpleDelay
