/*
 * Watches the gain and mute of one fader, or of every regular of a regularity, and sets the event
 * source status to true while any watched fader meets the trigger condition. Configuration arrives
 * through a memento or through settings args and goes through SetParams, which ends with
 * UpdateIfAllowed. Update tears down the previous connections with Destroy. Then, for each path
 * found in use, it creates a gain control and a mute control, assigns them to FaderGain and
 * FaderMute functions, and hooks the path's InUseChanged. The value handlers store the latest gain
 * and mute per regular under m_lock, and Activated recomputes the set of triggering faders to
 * produce the status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
  /// <devdoc>
  ///   A helper class that listens to fader gains and fader mutes. Notify the subscribers
  ///   when the combination of gain and mute passes a certain gain threshold.
  /// </devdoc>
  internal class FaderEventSourceHost : EventSourceHost
  {
    /// <summary>
    /// Prefix of the gain control id; Update appends the regular number, so regular 4 gets
    /// "FaderEventSourceHost_Gain4".
    /// </summary>
    private const string lastWrapper = "FaderEventSourceHost_Gain";
    /// <summary>
    /// Prefix of the mute control id, built the same way as the gain id.
    /// </summary>
    private const string variableMap = "FaderEventSourceHost_Mute";

    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="targetCaratPos"></param>
    /// <param name="eventCount"></param>
    /// <param name="traceAssigner"></param>
    public FaderEventSourceHost(int targetCaratPos, int eventCount, SeverityTraceSource traceAssigner)
      : base(targetCaratPos, eventCount, traceAssigner)
    {
    }

    /// <summary>
    /// The first constructor leaves the threshold at 0.0 and the direction flag false; this one
    /// sets both trigger fields before any configuration arrives.
    /// </summary>
    public FaderEventSourceHost(int targetCaratPos, int eventCount,
      SeverityTraceSource traceAssigner, double gainAbove, bool gainBelow)
      : this(targetCaratPos, eventCount, traceAssigner)
    {
      m_triggerGainAbove = gainAbove;
      m_triggerGainBelow = gainBelow;
    }

    protected override string DebugTracableTypeName
    {
      get { return "FaderEventSourceHost"; }
    }

    /// <summary>
    /// A value of 0 means no target: FindLine then returns false without a lookup, so Update
    /// creates no controls. Update also resets this field to 0 whenever it creates none.
    /// </summary>
    protected AssignerRegularity m_fTargetReg;
    /// <summary>
    /// Regular watched when m_bIgnoreRegular is false; it is also the only fader whose travel range
    /// clamps the threshold.
    /// </summary>
    protected int m_fTarget;
    /// <summary>
    /// When true, Update walks every regular from AssignerRegularityHelper.AllRegulars instead of
    /// only m_fTarget.
    /// </summary>
    protected bool m_bIgnoreRegular;
    /// <summary>
    /// Selects the function names: 0 gives "FaderGain" and "FaderMute", while n gives the name with
    /// n+1 appended, so 1 gives "FaderGain2".
    /// </summary>
    protected int m_fRequiredFaderGroupNumber;
    protected bool m_bIgnoreMute;
    /// <summary>
    /// Keyed by regular; the handlers recover the regular by searching these values for the sender,
    /// and Dictionary.Add throws if Update meets the same regular twice.
    /// </summary>
    protected Dictionary<int, EventAssignerControl> m_FaderControls = new Dictionary<int, EventAssignerControl>();
    protected Dictionary<int, EventAssignerControl> m_muteControls = new Dictionary<int, EventAssignerControl>();

    // dictionary of fader gains to track.
    private readonly Dictionary<int, double> m_fFaderGainValues = new Dictionary<int, double>();

    // dictionary of mutes to track.
    private readonly Dictionary<int, bool> m_fMuteValues = new Dictionary<int, bool>();

    /// <summary>
    /// Regulars currently meeting the trigger condition, kept free of duplicates by Activated; a
    /// non-empty list means status true.
    /// </summary>
    private readonly List<int> m_faderNumbers = new List<int>();

    // paths whose InUseChanged event currently has our handler attached.
    private readonly List<IEventManagerAccessiblePath> m_hookedPaths = new List<IEventManagerAccessiblePath>();

    /// <summary>
    /// Guards m_faderNumbers and the two value dictionaries, which the value handlers and Destroy
    /// touch; the control dictionaries are not accessed under it.
    /// </summary>
    private readonly object m_lock = new object();

    /// <summary>
    ///   Store the Gain Value we are going to detect.
    /// </summary>
    private double m_triggerGainAbove;

    /// <summary>
    ///   Store whether the event triggers at or above the Gain Value rather than below it.
    /// </summary>
    private bool m_triggerGainBelow;

    #region Public Properties

    public AssignerRegularity FaderTargetRegularity
    {
      get { return m_fTargetReg; }
    }

    public int FaderTargetRegular
    {
      get { return m_fTarget; }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns true only when a target regularity is set, the path exists and the path is in use; a
    /// missing path is traced as an error and counts as not in use. The zero check reads the field
    /// m_fTargetReg, not the targetReg argument.
    /// </summary>
    private bool FindLine(AssignerRegularity targetReg, int target, out IEventManagerAccessiblePath path)
    {
      if (this.m_fTargetReg == 0)
      {
        path = null;
      }
      else
      {
        path = EventManager.Instance.PathAccessor.GetPath(targetReg, target);
        if (path == null)
          TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Path for {0} {1}", targetReg, target);
      }

      return path?.InUse ?? false;
    }

    /// <summary>
    ///   Occurs if a fader becomes un-used.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnPathInUseChanged(object sender, EventArgs e)
    {
      var path = sender as IEventManagerAccessiblePath;
      IEventManagerAccessiblePath newPath;
      // The handler is hooked only on paths that were in use, so a false result here means the
      // watched fader went out of use; the host then rebuilds and asks the manager to refresh the
      // selected module.
      if (path != null && !FindLine(path.RegularAndRegularity.Regularity, path.RegularAndRegularity.Regular, out newPath))
      {
        UpdateIfAllowed();
        EventManager.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
      }
    }

    #endregion Private Methods

    protected override void Update()
    {
      // Clean up my connections.
      Destroy();

      // Destroy runs first so controls, handlers and stored values from a previous build are
      // dropped; without it the Add calls below would throw on regulars already present, and old
      // handlers would keep firing.
      base.Update();

      // For example, with m_bIgnoreRegular false and m_fTarget 5, only regular 5 is examined.
      IEnumerable<int> ids = !m_bIgnoreRegular ? new[] { m_fTarget } : AssignerRegularityHelper.AllRegulars(m_fTargetReg);
      foreach (int regular in ids)
      {
        IEventManagerAccessiblePath path;
        // Only regulars with an in-use path, a non-zero regularity and a number at least
        // AssignerRegularityHelper.Min get controls; other regulars are skipped without a trace.
        if (FindLine(m_fTargetReg, regular, out path) && (m_fTargetReg != 0)
          && regular >= AssignerRegularityHelper.Min(m_fTargetReg))
        {
          var fFaderGainFunction = new FunctionId((m_fRequiredFaderGroupNumber == 0) ? "FaderGain" : "FaderGain" + (m_fRequiredFaderGroupNumber + 1), m_fTargetReg, regular, 0);

          // get a control to drive our assignment display
          var pFaderControl = new EventAssignerControl(new ControlId(lastWrapper + regular, AssignerRegularity.RefTargeted, m_eventRoutingId, m_parentRoutingId));
          m_FaderControls.Add(regular, pFaderControl);

          // The handlers are attached before AssignById, so any change raised while the assignment
          // runs reaches them.
          pFaderControl.PrepareChanged += OnFaderGainPreparedChanged;
          pFaderControl.DisplayChanged += OnFaderGainValueChanged;

          Assigner.TheAssigner.AssignById(pFaderControl, fFaderGainFunction, AssignerFunctionLocation.EventManager);

          var muteFunction = new FunctionId((m_fRequiredFaderGroupNumber == 0) ? "FaderMute" : "FaderMute" + (m_fRequiredFaderGroupNumber + 1), m_fTargetReg, regular, 0);

          // get a control to drive our assignment display
          var pMuteControl = new EventAssignerControl(new ControlId(variableMap + regular, AssignerRegularity.RefTargeted, m_eventRoutingId, m_parentRoutingId));
          m_muteControls.Add(regular, pMuteControl);

          pMuteControl.DisplayChanged += OnFaderMuteValueChanged;

          Assigner.TheAssigner.AssignById(pMuteControl, muteFunction, AssignerFunctionLocation.EventManager);

          // Paths are recorded in m_hookedPaths so Destroy can detach exactly the handlers added
          // here.
          path.InUseChanged += OnPathInUseChanged;
          m_hookedPaths.Add(path);
        }
      }

      // When no fader qualified, target and regularity are zeroed. Later FindLine calls then
      // return false, and CreateMemento saves zeros until SetParams sets a target again.
      if ((m_FaderControls.Count == 0) && (m_muteControls.Count == 0))
      {
        this.m_fTargetReg = 0;
        this.m_fTarget = 0;
      }
    }

    /// <summary>
    /// Undoes Update: it detaches the path and control handlers, calls PrepareForDestroy on each
    /// control and empties the dictionaries. It also clears the stored values under the lock, so a
    /// later rebuild starts with no gain or mute known. It does not set the status itself.
    /// </summary>
    public override void Destroy()
    {
      // Every path that had a handler attached is unhooked.
      foreach (IEventManagerAccessiblePath path in m_hookedPaths)
        path.InUseChanged -= OnPathInUseChanged;
      m_hookedPaths.Clear();

      foreach (EventAssignerControl pFaderControl in m_FaderControls.Values)
      {
        pFaderControl.DisplayChanged -= OnFaderGainValueChanged;
        pFaderControl.PrepareChanged -= OnFaderGainPreparedChanged;
        pFaderControl.PrepareForDestroy();
      }

      m_FaderControls.Clear();

      foreach (EventAssignerControl pMuteControl in m_muteControls.Values)
      {
        pMuteControl.DisplayChanged -= OnFaderMuteValueChanged;
        pMuteControl.PrepareForDestroy();
      }

      m_muteControls.Clear();

      lock (m_lock)
      {
        m_faderNumbers.Clear();
        m_fFaderGainValues.Clear();
        m_fMuteValues.Clear();
      }

      base.Destroy();
    }

    private void OnFaderGainPreparedChanged(object sender, PrepareEventArgs e)
    {
      // Filter for the fader that matches my target.
      EventAssignerControl pFiredFader = sender as EventAssignerControl;
      // FirstOrDefault yields 0 when the sender is not among the gain controls.
      int firedControlSv = m_FaderControls.Where(pair => pair.Value.Equals(pFiredFader)).Select(pair => pair.Key).FirstOrDefault();

      var pFaderDisplayer = e as RealPrepareEventArgs;
      if (pFiredFader != null && pFaderDisplayer != null)
      {
        // Only the target fader's range is used: with TravelMin -90 and TravelMax 10, a threshold
        // of 20 becomes 10 and -50 stays -50. The clamped value replaces m_triggerGainAbove and is
        // what CreateMemento later saves.
        if (firedControlSv == m_fTarget)
        {
          // clamp the trigger gain value between the limits of the fader.
          m_triggerGainAbove = Math.Min(pFaderDisplayer.TravelMax, Math.Max(pFaderDisplayer.TravelMin, m_triggerGainAbove));
        }
      }
    }

    /// <summary>
    ///   Occurs if the attached fader gain value changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFaderGainValueChanged(object sender, ValueEventArgs e)
    {
      EventAssignerControl firedFader = sender as EventAssignerControl;
      int firedControlSv = m_FaderControls.Where(pair => pair.Value.Equals(firedFader)).Select(pair => pair.Key).FirstOrDefault();

      var displayer = e as DisplayRealValueEventArgs;
      if (displayer != null && firedFader != null)
      {
        lock (m_lock)
        {
          // The gain is stored only for DisplayRealValueEventArgs, but Activated runs in every
          // case, so the regular is re-evaluated with whatever values are already known.
          m_fFaderGainValues[firedControlSv] = displayer.EffectiveValue;
        }
      }

      Activated(firedControlSv);
    }

    /// <summary>
    ///   Occurs if the attached fader mute value changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFaderMuteValueChanged(object sender, ValueEventArgs e)
    {
      EventAssignerControl firedControl = sender as EventAssignerControl;
      int controlSn = m_muteControls.Where(pair => pair.Value.Equals(firedControl)).Select(pair => pair.Key).FirstOrDefault();

      // Anything other than a switch On or Shift, or an LED On, counts as unmuted, including
      // argument types not handled below.
      bool firedMute = false;

      var mute = e as SwitchValueEventArgs;
      var muteLed = e as LedValueEventArgs;
      if (mute != null)
      {
        if (mute.SwitchValue == SwitchEventType.On || mute.SwitchValue == SwitchEventType.Shift)
          firedMute = true;
      }
      else if (muteLed != null)
      {
        if (muteLed.LedStatus == LedStatus.On)
          firedMute = true;
      }

      if (firedControl != null)
      {
        lock (m_lock)
        {
          // Stored only when the sender is an EventAssignerControl; a sender missing from
          // m_muteControls is stored under regular 0.
          m_fMuteValues[controlSn] = firedMute;
        }
      }

      Activated(controlSn);
    }

    /// <summary>
    ///   Helper method that determines if the fader has passed our gain and notifies
    ///   our listeners if necessary.
    /// </summary>
    /// <param name="controlSn"></param>
    private void Activated(int controlSn)
    {
      bool fResult = false;

      lock (m_lock)
      {
        // remove the fader number first just in case it's already in the list
        m_faderNumbers.Remove(controlSn);

        // A regular is judged only once both its gain and its mute are known; until then it stays
        // out of the list after the removal above.
        if (m_fFaderGainValues.ContainsKey(controlSn) && m_fMuteValues.ContainsKey(controlSn))
        {
          double gain = m_fFaderGainValues[controlSn];
          bool mute = m_fMuteValues[controlSn];
          // With m_triggerGainBelow false, a threshold of -30 and mute off or ignored, a gain of
          // -60 triggers and -10 does not; with the flag true the test flips to gain >= -30. A
          // muted fader, with mute not ignored, triggers only when m_triggerGainBelow is false.
          if (m_bIgnoreMute || !mute)
          {
            // mute is off or ignored, so do a direct gain compare
            if (m_triggerGainBelow ? gain >= m_triggerGainAbove : gain < m_triggerGainAbove)
              m_faderNumbers.Add(controlSn);
          }
          else if (!m_bIgnoreMute && !m_triggerGainBelow)
          {
            // mute is on, so always 'trigger' the event for below gain cases
            m_faderNumbers.Add(controlSn);
          }
        }

        // The status reflects all watched faders: it stays true while any regular remains in the
        // list. SetCurrentStatus is called after the lock is released.
        fResult = m_faderNumbers.Count > 0;
      }

      // set my status.
      SetCurrentStatus(fResult ? BoolValueEventArgs.True : BoolValueEventArgs.False);
    }

    /// <summary>
    /// Sets the trigger fields and the target and leaves the rebuild to UpdateIfAllowed;
    /// FaderStartEventSourceHost adds a two-argument overload that forwards to this one.
    /// </summary>
    protected void SetParams(AssignerRegularity sRegType, int fTarget, double gainAbove, bool gainBelow)
    {
      m_triggerGainAbove = gainAbove;
      m_triggerGainBelow = gainBelow;

      m_fTarget = fTarget;
      m_fTargetReg = sRegType;
      UpdateIfAllowed();
    }

    #region memento pattern implementation

    public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
    {
      base.ConfigureFromMemento(memento, owner);
      var concreteMemento = memento as FaderEventSourceHostMemento;
      if (concreteMemento != null)
      {
        // The group and ignore flags are assigned before SetParams because Update reads them and
        // SetParams ends with UpdateIfAllowed.
        m_fRequiredFaderGroupNumber = concreteMemento.FaderGroupIndex;
        m_bIgnoreMute = concreteMemento.IgnoreMute;
        m_bIgnoreRegular = concreteMemento.IgnoreRegular;
        SetParams(concreteMemento.TargetRegularity, concreteMemento.Target, concreteMemento.TriggerGainValue, concreteMemento.TriggerGainBelow);
      }
    }

    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
    {
      base.ConfigureFromEventArgs(args, owner);
      var concreteArgs = args as FaderEventSourceSettingsValueEventArgs;
      if (concreteArgs != null)
      {
        m_fRequiredFaderGroupNumber = concreteArgs.FaderIndex;
        m_bIgnoreMute = concreteArgs.IgnoreMute;
        m_bIgnoreRegular = concreteArgs.IgnoreRegular;
        // The args' TriggerGainAbove value is passed as the gainBelow parameter, so it is stored
        // in m_triggerGainBelow.
        SetParams(concreteArgs.Regularity, concreteArgs.Regular, concreteArgs.TriggerGainValue, concreteArgs.TriggerGainAbove);
      }
    }

    public override EventModuleHostMemento CreateMemento()
    {
      // The argument order matches the memento constructor below; the base receives the event and
      // parent routing ids and the ignored-status flag.
      return new FaderEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_fTargetReg, m_fTarget, m_bIgnoreRegular, m_fRequiredFaderGroupNumber, m_bIgnoreMute, m_triggerGainAbove, m_triggerGainBelow, SourceStatusIsIgnored);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
      // Carries IsEnabled and CurrentStatusBool in addition to the fields the memento saves.
      return new FaderEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
        CurrentStatusBool, m_fTargetReg, m_fTarget, m_bIgnoreRegular, m_fRequiredFaderGroupNumber, m_bIgnoreMute, m_triggerGainAbove, m_triggerGainBelow, SourceStatusIsIgnored);
    }

    #endregion

    /// <summary>
    /// Serializable snapshot of the configuration; the ProtoMember numbers identify the fields in
    /// stored data, so changing them stops data written with the old numbers from being read.
    /// </summary>
    [ProtoContract()]
    public class FaderEventSourceHostMemento : EventSourceHostMemento
    {
      [ProtoMember(1)]
      private readonly AssignerRegularity m_targetReg;

      [ProtoMember(2)]
      private readonly int m_target;

      [ProtoMember(3)]
      private readonly bool m_ignoreRegular;

      [ProtoMember(4)]
      private readonly int m_faderGroupIndex;

      [ProtoMember(5)]
      private readonly bool m_ignoreMute;

      [ProtoMember(6)]
      private readonly double m_triggerGainValue;

      [ProtoMember(7)]
      private readonly bool m_triggerGainBelow;

      public FaderEventSourceHostMemento()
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
      /// <param name="ignoreRegular"> </param>
      /// <param name="faderGroupIndex"> </param>
      /// <param name="ignoreMute"> </param>
      /// <param name="triggerGainValue"> </param>
      /// <param name="triggerGainBelow"> </param>
      /// <param name="sourceStatusIgnored"> </param>
      public FaderEventSourceHostMemento(int sourceTargetIndex, int ownerTargetIndex, AssignerRegularity targetReg, int target, bool ignoreRegular, int faderGroupIndex, bool ignoreMute, double triggerGainValue, bool triggerGainBelow, bool sourceStatusIgnored)
        : base(sourceTargetIndex, ownerTargetIndex, sourceStatusIgnored, false, false)
      {
        m_targetReg = targetReg;
        m_target = target;
        m_ignoreRegular = ignoreRegular;
        m_faderGroupIndex = faderGroupIndex;
        m_ignoreMute = ignoreMute;
        m_triggerGainValue = triggerGainValue;
        m_triggerGainBelow = triggerGainBelow;
      }

      public AssignerRegularity TargetRegularity
      {
        get { return m_targetReg; }
      }

      public int Target
      {
        get { return m_target; }
      }

      public bool IgnoreRegular
      {
        get { return m_ignoreRegular; }
      }

      public int FaderGroupIndex
      {
        get { return m_faderGroupIndex; }
      }

      public bool IgnoreMute
      {
        get { return m_ignoreMute; }
      }

      public double TriggerGainValue
      {
        get { return m_triggerGainValue; }
      }

      public bool TriggerGainBelow
      {
        get { return m_triggerGainBelow; }
      }
    }
  }
}
