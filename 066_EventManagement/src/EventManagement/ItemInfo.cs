/*
 * Three event sources for the event manager's boolean status. BookmarkInfo sets its CurrentStatus
 * from switch presses on a trigger source, using one of several toggle or momentary modes.
 * AspectLayout assigns two controls to a fader's gain and mute functions and derives its status
 * from the gain level and the mute state. MenuItemFactory only fixes the display style it passes
 * to its base constructor. Each host keeps its settings both in a protobuf memento and in a
 * settings event args. Build wires up sources and handlers, and Destroy unhooks them so that a
 * later Build can start over.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace EventManagement
{
  internal class BookmarkInfo : PRIRORA.EventManagement.EventSourceHost
  {
    /// <summary>
    /// Stores the event even when no source exists yet, but adds the handlers and validity flags
    /// only when both are non-null. Callers call this only while m_userKeyEvent is null, and
    /// Destroy clears it, so each build/destroy cycle subscribes at most once.
    /// </summary>
    private void BuildFor(Event __ev)
    {
      m_userKeyEvent = __ev;
      if (m_userKeySource != null && m_userKeyEvent != null)
      {
        m_userKeyEvent.NameChanged += OnEventNameChanged;

        // Called directly so that the source's legend shows the current name before any rename
        // happens.
        OnEventNameChanged(m_userKeyEvent, null);
        m_userKeySource.SetInputValidity(InputValidity.Event, true);
        m_userKeySource.SetOutputValidity(OutputValidity.Event, true);
        m_userKeySource.Triggered += OnUserKeySourceTriggered;
      }
    }

    private void OnEventNameChanged(object sender, EventArgs e)
    {
      if (m_userKeyEvent != null && m_userKeySource != null)
      {
        // The legend is replaced by a one-element array holding just the event name.
        m_userKeySource.ReplaceLegends(new string[] { m_userKeyEvent.Name }, true);
      }
    }

    /// <summary>
    /// Undefined and Unknown values are ignored. In Toggle mode only Press or PressAndHold act, and
    /// each one flips the status. In the other modes a press sets true and records the time. A
    /// release normally sets false. In ToggleOnReleasePressAndHold, a release that comes after the
    /// hold time leaves the status as it was.
    /// </summary>
    private void OnUserKeySourceTriggered(object sender, EventArgs e)
    {
      SwitchValueEventArgs pressed = e as SwitchValueEventArgs;

      if ((pressed != null) && !(pressed.SwitchValue == SwitchEventType.Undefined
        || pressed.SwitchValue == SwitchEventType.Unknown))
      {
        bool wasPressOrDouble = pressed.SwitchValue == SwitchEventType.Press
          || pressed.SwitchValue == SwitchEventType.PressAndHold;

        if ((m_userKeyAction != UserKeyAction.Toggle) || wasPressOrDouble)
        {
          // Any CurrentStatus that is not a true BoolValueEventArgs, null included, reads as false
          // here.
          bool inverse = CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue;

          if (m_userKeyAction == UserKeyAction.Toggle)
          {
            inverse = !inverse;
          }
          else
          {
            // Set for any value that is not Press or PressAndHold, such as a release. It then
            // becomes true only if the hold time has passed since the last recorded press.
            bool press_or_hold = !wasPressOrDouble;

            if (press_or_hold)
            {
              // The hold duration is treated as milliseconds and converted to Stopwatch ticks. For
              // example, 500 with a Frequency of 10,000,000 gives a threshold of 5,000,000 ticks.
              press_or_hold = Stopwatch.GetTimestamp() - m_lastTime >
                Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0;
            }

            if (wasPressOrDouble
              || m_userKeyAction != UserKeyAction.ToggleOnReleasePressAndHold
              || !press_or_hold)
            {
              inverse = wasPressOrDouble;
              // Refreshed on every press and on every release that changes the status, so the next
              // hold is measured from here.
              m_lastTime = Stopwatch.GetTimestamp();
            }
          }

          CurrentStatus = inverse ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }
      }
    }

    /// <summary>
    /// Pushes a simulated press or release through the normal handler. In Toggle mode, passing
    /// false does nothing because releases are ignored.
    /// </summary>
    public override void InvokeTest(bool on)
    {
      if (m_userKeySource != null)
      {
        OnUserKeySourceTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
      }
    }

    /// <summary>
    /// Other memento types are ignored. If Build found a source but no event, the owner passed in
    /// here is bound late.
    /// </summary>
    public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
    {
      if (memento is BookmarkInfoMemento)
      {
        var m = (BookmarkInfoMemento)memento;

        if (m_userKeyEvent == null && m_userKeySource != null)
        {
          BuildFor(owner);
        }

        m_userKeyAction = m.UserKeyAction;
      }
    }

    /// <summary>
    /// Only the action is taken from the args. The routing ids they carry are not applied.
    /// </summary>
    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
    {
      if (args is UserKeyEventSourceSettingsValueEventArgs)
      {
        var a = (UserKeyEventSourceSettingsValueEventArgs)args;

        m_userKeyAction = a.Action;
      }
    }

    public override EventModuleHost.EventModuleHostMemento CreateMemento()
    {
      // Carries the routing ids and the action, which is the one setting this host persists.
      return new BookmarkInfoMemento(m_eventRoutingId, m_parentRoutingId, m_userKeyAction);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
      return new UserKeyEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_userKeyAction);
    }

    #region Auto Generated Functions

    /// <summary>
    /// The base builds first. The source is fetched only once per build cycle and the event is
    /// looked up by the same routing id, so calling this again does not add handlers twice.
    /// </summary>
    public override void Build()
    {
      base.Build();

      if (m_userKeySource == null)
      {
        m_userKeySource = Singleton<EventManager>.Instance.DisconnectLineAndDisconnectNetwork(m_eventRoutingId);
      }

      if (m_userKeyEvent == null)
      {
        Event ev = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
        if (ev != null)
        {
          BuildFor(ev);
        }
      }
    }

    /// <summary>
    /// Puts the source back to Normal validity and its default legends and detaches from it. Both
    /// references are cleared so that Build fetches them again. The base is torn down last.
    /// </summary>
    public override void Destroy()
    {
      if (m_userKeySource != null)
      {
        m_userKeySource.SetOutputValidity(OutputValidity.Normal, true);
        m_userKeySource.SetInputValidity(InputValidity.Normal, true);
        m_userKeySource.ResetLegends();
        m_userKeySource.Triggered -= OnUserKeySourceTriggered;
        m_userKeySource = null;
      }

      if (m_userKeyEvent != null)
      {
        m_userKeyEvent.NameChanged -= OnEventNameChanged;
        m_userKeyEvent = null;
      }

      base.Destroy();
    }

    #endregion Auto Generated Functions

    #region Constructors

    public BookmarkInfo(int rm, int rmt)
      : base(rm, rmt)
    {
      // Toggle is the default until a memento or settings args supply another action.
      m_userKeyAction = UserKeyAction.Toggle;
    }

    #endregion Constructors

    #region Fields And Properties

    #region Settings Fields

    private UserKeyAction m_userKeyAction;

    #endregion Settings Fields

    #region Extracted Functions Fields

    private EventTriggerAssignerFunction m_userKeySource;

    private Event m_userKeyEvent;

    /// <summary>
    /// Stopwatch timestamp of the last press. It starts at 0, so a release before any press counts
    /// as a long hold.
    /// </summary>
    private long m_lastTime;

    #endregion Extracted Functions Fields

    #endregion Fields And Properties

    #region Memento

    /// <summary>
    /// Protobuf form of the action. The parameterless constructor lets the serializer create
    /// instances.
    /// </summary>
    [ProtoContract]
    public class BookmarkInfoMemento : EventSourceHost.EventSourceHostMemento
    {
      [ProtoMember(1)]
      private readonly UserKeyAction m_userKeyAction;

      public BookmarkInfoMemento()
      {
      }

      public BookmarkInfoMemento
        (int eventId, int moduleBaseId, UserKeyAction keyAction)
        : base(eventId, moduleBaseId)
      {
        m_userKeyAction = keyAction;
      }

      public UserKeyAction UserKeyAction
      {
        get
        {
          return m_userKeyAction;
        }
      }
    }

    #endregion Memento
  }

  internal class AspectLayout : PRIRORA.EventManagement.EventSourceHost
  {
    /// <summary>
    /// Control names used for the gain and mute controls made in Build. Both controls share this
    /// host's routing ids.
    /// </summary>
    const string m_faderGainEventTarget = "FaderStartEventSourceHost_Gain";
    const string m_faderMuteEventTarget = "FaderStartEventSourceHost_Mute";

    /// <summary>
    /// The fader counts as mapped only when the viewer returns a value for the current type and
    /// index.
    /// </summary>
    private bool IsFaderMapped()
    {
      return PathNumMapViewer.TheViewer.GetRegular(m_faderType, m_faderIndex).HasValue;
    }

    private void ReactToMapChanged(object sender, AssignerRegularityEventArgs e)
    {
      // Reacts only when the map change concerns this fader's type and the fader is no longer
      // mapped. Build then resets the selection, and the update request lets the selected module
      // show it.
      if (e.Regularity == m_faderType && !IsFaderMapped())
      {
        // Refresh/rebuild
          Build();
          Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
      }
    }

    private void Gain_DisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs e)
    {
      DisplayRealValueEventArgs args = e as DisplayRealValueEventArgs;

      if (args != null)
      {
        // Values of any other type keep the last gain, but the status is still recomputed.
        m_faderGain = args.EffectiveValue;
      }

      Flush();
    }

    private void Mute_DisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs e)
    {
      SwitchValueEventArgs swArgs = e as SwitchValueEventArgs;
      LedValueEventArgs ledArgs = e as LedValueEventArgs;
      bool buttonDown = false;

      if (swArgs != null)
      {
        // Press or PressAndHold on a switch, or a Mid LED, counts as muted. Every other value,
        // unknown types included, clears the mute.
        if (swArgs.SwitchValue == SwitchEventType.Press || swArgs.SwitchValue ==
          SwitchEventType.PressAndHold)
        {
          buttonDown = true;
        }
      }
      else if (ledArgs != null)
      {
        if (ledArgs.LedStatus == LedStatus.Mid)
        {
          buttonDown = true;
        }
      }

      m_faderMute = buttonDown;

      Flush();
    }

    /// <summary>
    /// The status is true when the gain is at least -50.0 and either mute is ignored or the fader
    /// is not muted. FaderStop inverts it. For example, a gain of -60 gives false, or true under
    /// FaderStop. A gain of -20 while muted gives false unless m_faderWhenMuted is set.
    /// </summary>
    private void Flush()
    {
      bool status = false;

      if (m_faderWhenMuted || !m_faderMute)
      {
        if (m_faderGain >= -50.0)
        {
          status = true;
        }
      }

      if (m_userKeyAction == FaderStartAction.FaderStop)
      {
        status = !status;
      }

      CurrentStatus = status ? BoolValueEventArgs.True : BoolValueEventArgs.False;
    }

    public void SetActiveFader(AssignerRegularity pType, int pIndex)
    {
      // Rebuilds only when the type or index really changes, so the same fader keeps its existing
      // controls.
      if (m_faderType != pType || m_faderIndex != pIndex)
      {
        m_faderIndex = pIndex;
        m_faderType = pType;

        Build();
      }
    }

    public override void PrepareForDeletion()
    {
      base.PrepareForDeletion();
      // Drops the MapChanged subscription made in the constructor. Destroy alone leaves it in
      // place.
      PathNumMapViewer.TheViewer.MapChanged -= ReactToMapChanged;
    }

    public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
    {
      if (memento is FadersStartEventSourceHostMemento)
      {
        FadersStartEventSourceHostMemento m = (FadersStartEventSourceHostMemento)memento;

        // Channel and mute flag are set before SetActiveFader so that any rebuild uses them. If
        // the fader is unchanged, no rebuild happens here.
        m_faderChannel = m.FaderChannel;
        m_faderWhenMuted = m.FaderWhenMuted;
        
        SetActiveFader(m.FaderType, m.FaderIndex);
      }
    }

    public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
    {
      if (args is FaderStartEventSourceSettingsValueEventArgs)
      {
        FaderStartEventSourceSettingsValueEventArgs a = (FaderStartEventSourceSettingsValueEventArgs)args;

        // The channel comes from a.FaderIndex and the fader index from a.Regular. When only the
        // channel changes on the same fader, SetActiveFader would not rebuild, so Build is called
        // here to pick up the new channel.
        bool channelChanged = m_faderChannel != a.FaderIndex;
        m_faderChannel = a.FaderIndex;
        m_faderWhenMuted = a.IgnoreMute;

        if (channelChanged && m_faderType == a.Regularity && m_faderIndex == a.Regular)
        {
          Build();
        }

        SetActiveFader(a.Regularity, a.Regular);
      }
    }

    public override EventModuleHost.EventModuleHostMemento CreateMemento()
    {
      return new FadersStartEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId,
        m_faderType, m_faderIndex, m_faderChannel, m_faderWhenMuted);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
      return new FaderStartEventSourceSettingsValueEventArgs (m_eventRoutingId, m_parentRoutingId,
        m_faderType, m_faderIndex, m_faderChannel, m_faderWhenMuted);
    }

    public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
    {
      // A duplicate keeps only the mute flag. Its fader type is Undefined and its index and
      // channel are 0, so the copy starts unbound.
      return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
        AssignerRegularity.Undefined, 0, 0, m_faderWhenMuted);
    }

    #region Extracted Functions Properties

    public AssignerRegularity FaderType
    {
      get
      {
        return m_faderType;
      }
    }

    public int FaderIndex
    {
      get
      {
        return m_faderIndex;
      }
    }
    #endregion  Extracted Functions Properties

    #region Auto Generated Functions

    public override void Build()
    {
      // Destroy runs first, so earlier controls are released before new ones are made. This keeps
      // each list at one control or none.
      Destroy();
      base.Build();

      if (!IsFaderMapped())
      {
        // A fader that has dropped out of the map is cleared, and no controls are created below.
        m_faderType = AssignerRegularity.Undefined;
        m_faderIndex = 0;
      }


      if (m_faderType != AssignerRegularity.Undefined && m_faderIndex >=
        AssignerRegularityHelper.Min(m_faderType))
      {
        // Channel 0 uses the bare name "FaderGain". Any other channel appends channel+1, so
        // channel 1 gives "FaderGain2". The mute name below follows the same rule.
        FunctionId faderGainId =
          new FunctionId("FaderGain" +
          (m_faderChannel == 0 ? "" : (m_faderChannel + 1).ToString()),
          m_faderType, m_faderIndex, 0);

        EventAssignerControl c = new EventAssignerControl(
          new ControlId(m_faderGainEventTarget, AssignerRegularity.Event, m_eventRoutingId,
          m_parentRoutingId));
        c.DisplayChanged += Gain_DisplayChanged;
        Assigner.TheAssigner.AssignById(c, faderGainId, AssignerFunctionLocation.Console);
        m_generatedEventAssigners.Add(c);


        FunctionId faderMuteId =
          new FunctionId("FaderMute" +
          (m_faderChannel == 0 ? "" : (m_faderChannel + 1).ToString()),
          m_faderType, m_faderIndex, 0);

        EventAssignerControl c2 = new EventAssignerControl(
          new ControlId(m_faderMuteEventTarget, AssignerRegularity.Event, m_eventRoutingId,
          m_parentRoutingId));
        c2.DisplayChanged += Mute_DisplayChanged;
        Assigner.TheAssigner.AssignById(c2, faderMuteId, AssignerFunctionLocation.Console);
        m_generatedEventAssigners2.Add(c2);
      }
    }

    /// <summary>
    /// Each control is unhooked and prepared for destroy before the lists are cleared, then the
    /// base is torn down.
    /// </summary>
    public override void Destroy()
    {
      foreach (EventAssignerControl c in m_generatedEventAssigners)
      {
        c.DisplayChanged -= Gain_DisplayChanged;
        c.PrepareForDestroy();
      }

      m_generatedEventAssigners.Clear ();

      foreach (EventAssignerControl c in m_generatedEventAssigners2)
      {
        c.DisplayChanged -= Mute_DisplayChanged;
        c.PrepareForDestroy();
      }

      m_generatedEventAssigners2.Clear();

      base.Destroy();
    }

    #endregion Auto Generated Functions

    #region Constructors

    public AspectLayout(int rm, int rmt, FaderStartAction keyAction)
      : base(rm, rmt)
    {
      m_userKeyAction = keyAction;
      // Subscribed for the host's whole lifetime. Only PrepareForDeletion removes it.
      PathNumMapViewer.TheViewer.MapChanged += ReactToMapChanged;
    }

    #endregion Constructors

    #region Fields And Properties

    #region Settings Fields

    protected AssignerRegularity m_faderType = AssignerRegularity.Undefined;
    protected int m_faderIndex = 0;
    protected int m_faderChannel = 0;
    protected bool m_faderWhenMuted = false;
    /// <summary>
    /// Set only by the constructor. It appears in neither the memento nor the settings args.
    /// </summary>
    protected FaderStartAction m_userKeyAction = FaderStartAction.Undefined;

    #endregion Settings Fields

    #region Extracted Functions Fields

    protected List<EventAssignerControl> m_generatedEventAssigners = new List<EventAssignerControl>();
    protected List<EventAssignerControl> m_generatedEventAssigners2 = new List<EventAssignerControl>();

    /// <summary>
    /// Starts far below the -50.0 threshold, so the status is false, or true under FaderStop, until
    /// a gain value arrives.
    /// </summary>
    private double m_faderGain = -10000.0;
    private bool m_faderMute = false;

    #endregion Extracted Functions Fields

    #endregion Fields And Properties

    #region Memento

    /// <summary>
    /// Protobuf fields 1 to 4 hold the fader type, index, channel and mute flag.
    /// </summary>
    [ProtoContract]
    public class FadersStartEventSourceHostMemento : EventSourceHost.EventSourceHostMemento
    {
      [ProtoMember(1)]
      private readonly AssignerRegularity m_faderType;
      [ProtoMember(2)]
      private readonly int m_faderIndex;
      [ProtoMember(3)]
      private readonly int m_faderChannel;
      [ProtoMember(4)]
      private readonly bool m_faderWhenMuted;

      public FadersStartEventSourceHostMemento()
      {
      }

      public FadersStartEventSourceHostMemento
        (int eventId, int moduleBaseId, AssignerRegularity faderType, int faderIndex, int faderChannel,
        bool faderWhenMuted)
        : base(eventId, moduleBaseId)
      {
        m_faderType = faderType;
        m_faderIndex = faderIndex;
        m_faderChannel = faderChannel;
        m_faderWhenMuted = faderWhenMuted;
      }

      public AssignerRegularity FaderType
      {
        get
        {
          return m_faderType;
        }
      }

      public int FaderIndex
      {
        get
        {
          return m_faderIndex;
        }
      }

      public int FaderChannel
      {
        get
        {
          return m_faderChannel;
        }
      }

      public bool FaderWhenMuted
      {
        get
        {
          return m_faderWhenMuted;
        }
      }
    }

    #endregion Memento
    
  }

  internal class MenuItemFactory : EventManagerAssignerFunction
  {
    #region Constructors

    /// <summary>
    /// Forwards every argument and always uses DisplayAs.EnumSwitch as the display style.
    /// </summary>
    public MenuItemFactory(string description,
      AssignerRegularity regType, int regularity, int partition, EventManager parent)
      : base(description, regType, regularity, partition, DisplayAs.EnumSwitch, parent)
    {
    }

    #endregion Constructors
  }

}
