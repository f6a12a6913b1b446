/*
 * Specializes the fader host with a fixed threshold of -50, whose direction comes from the
 * FaderStartAction passed at construction. NoLessThan sets the base flag that makes gains at or
 * above the threshold trigger; any other action makes gains below it, or a mute that is not
 * ignored, trigger. Configuration supplies only the target, the fader group and the ignore-mute
 * flag. The two-argument SetParams forwards to the base only when the target changes, so the
 * configure methods call UpdateIfAllowed themselves when only the group changed. Its own memento
 * stores just those settings.
 */
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
  /// <devdoc>
  ///   A helper class that listens to fader gains and fader mutes with a fixed fader start
  ///   gain threshold. Notify the subscribers when a fader passes that threshold.
  /// </devdoc>
  internal class FaderStartEventSourceHost : FaderEventSourceHost
  {
    /// <summary>
    /// The base class can still clamp the -50 threshold set here to the target fader's travel
    /// range.
    /// </summary>
    public FaderStartEventSourceHost(int targetCaratPos, int eventCount, SeverityTraceSource traceAssigner, FaderStartAction gainBelow)
      : base(targetCaratPos, eventCount, traceAssigner, -50, gainBelow == FaderStartAction.NoLessThan)
    {
      m_gainBelow = gainBelow;
    }

    protected override string DebugTracableTypeName
    {
      get
      {
        return "FaderStartEventSourceHost";
      }
    }

    public void SetParams(AssignerRegularity sRegType, int fTarget)
    {
      // only call the paren't SetParams if needed, else we'll look like we've been updated when we havn't been.
      if (m_fTargetReg != sRegType || m_fTarget != fTarget)
      {
        // Resolves to the base four-argument SetParams and re-sends -50 with the direction derived
        // from m_gainBelow, so any earlier clamp of the threshold is replaced.
        SetParams(sRegType, fTarget, -50, m_gainBelow == FaderStartAction.NoLessThan);
      }
    }

    #region memento impl

    /// <summary>
    /// Assigned in the constructor and not saved in the memento; SetParams recomputes the trigger
    /// direction from it on each call.
    /// </summary>
    protected FaderStartAction m_gainBelow;

    public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
    {
      // The base method's cast to FaderEventSourceHostMemento yields null for this memento type,
      // which derives from EventSourceHostMemento, so the base applies only the common settings.
      // m_bIgnoreRegular is not read from this memento.
      base.ConfigureFromMemento(memento, owner);
      var concreteMemento = memento as FaderStartEventSourceHostMemento;
      if (concreteMemento != null)
      {
        // Computed before the fields are overwritten; it is true only when the group differs while
        // the regularity and target match, the case where SetParams skips the rebuild although the
        // function names would change.
        bool groupOnlyChanged = m_fRequiredFaderGroupNumber != concreteMemento.FaderGroupIndex && m_fTargetReg == concreteMemento.TargetRegularity && m_fTarget == concreteMemento.Target;
        m_fRequiredFaderGroupNumber = concreteMemento.FaderGroupIndex;
        m_bIgnoreMute = concreteMemento.IgnoreMute;
        // SetParams skips the rebuild when the target is unchanged, so a group change alone
        // calls UpdateIfAllowed here; a mute change alone does not.
        SetParams(concreteMemento.TargetRegularity, concreteMemento.Target);
        if (groupOnlyChanged)
          UpdateIfAllowed();
      }
    }

    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
    {
      base.ConfigureFromEventArgs(args, owner);
      var concreteArgs = args as FaderStartEventSourceSettingsValueEventArgs;
      if (concreteArgs != null)
      {
        // Same check as for the memento, made against the settings args before they are applied.
        bool groupOnlyChanged = m_fRequiredFaderGroupNumber != concreteArgs.FaderIndex && m_fTargetReg == concreteArgs.Regularity && m_fTarget == concreteArgs.Regular;
        m_fRequiredFaderGroupNumber = concreteArgs.FaderIndex;
        m_bIgnoreMute = concreteArgs.IgnoreMute;
        SetParams(concreteArgs.Regularity, concreteArgs.Regular);
        if (groupOnlyChanged)
          UpdateIfAllowed();
      }
    }

    public override EventModuleHostMemento CreateMemento()
    {
      // Saves only the target, group and ignore-mute flag; the threshold and direction come again
      // from the constructor's FaderStartAction.
      return new FaderStartEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_fTargetReg, m_fTarget, m_fRequiredFaderGroupNumber, m_bIgnoreMute, SourceStatusIsIgnored);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
      return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId,
        m_parentRoutingId, IsEnabled, CurrentStatusBool, m_fTargetReg, m_fTarget, m_fRequiredFaderGroupNumber, m_bIgnoreMute, SourceStatusIsIgnored);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
    {
      // A duplicate gets regularity, target and group 0, so once configured from these args it
      // watches no fader until a target is set; it keeps the mute and status flags.
      return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId,
        m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0, 0, m_bIgnoreMute, SourceStatusIsIgnored);
    }

    /// <summary>
    /// Unrelated to FaderEventSourceHostMemento, so its ProtoMember tags 1 to 4 carry different
    /// fields; changing them stops stored data from being read.
    /// </summary>
    [ProtoContract()]
    public class FaderStartEventSourceHostMemento : EventSourceHostMemento
    {
      [ProtoMember(1)]
      private readonly AssignerRegularity m_targetReg;

      [ProtoMember(2)]
      private readonly int m_target;

      [ProtoMember(3)]
      private readonly int m_faderGroupIndex;

      [ProtoMember(4)]
      private readonly bool m_ignoreMute;

      public FaderStartEventSourceHostMemento()
      {
        /* protobuf need an empty Ctor*/
      }

      /// <summary>
      ///   Constructor
      /// </summary>
      /// <param name="sourceTargetIndex"> </param>
      /// <param name="ownerTargetIndex"> </param>
      /// <param name="targetReg"> </param>
      /// <param name="target"> </param>
      /// <param name="faderGroupIndex"> </param>
      /// <param name="ignoreMute"> </param>
      /// <param name="sourceStatusIgnored"> </param>
      public FaderStartEventSourceHostMemento(int sourceTargetIndex,
        int ownerTargetIndex, AssignerRegularity targetReg, int target, int faderGroupIndex, bool ignoreMute, bool sourceStatusIgnored)
        : base(sourceTargetIndex, ownerTargetIndex, sourceStatusIgnored, false, false)
      {
        m_targetReg = targetReg;
        m_target = target;
        m_faderGroupIndex = faderGroupIndex;
        m_ignoreMute = ignoreMute;
      }

      public AssignerRegularity TargetRegularity
      {
        get { return m_targetReg; }
      }

      public int Target
      {
        get { return m_target; }
      }

      public int FaderGroupIndex
      {
        get { return m_faderGroupIndex; }
      }

      public bool IgnoreMute
      {
        get { return m_ignoreMute; }
      }
    }

    #endregion
  }
}
