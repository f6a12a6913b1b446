/*
 * Turns the gain and mute of one fader into a true/false event source status, either for one
 * channel or for every channel of a regularity. Update first clears everything through Destroy.
 * For each path in use it then builds a gain control and a mute control, assigns them by function
 * id and watches the path's InUseChanged event. Display callbacks store gains and mute states
 * under m_lock, and UpdateStatus derives the status from them. Configuration comes in through a
 * memento or settings args, both ending in SetPath, and goes back out through CreateMemento and
 * CollateEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace EventManagement
{
  class FaderEventSourceHost_Prirora : EventSourceHost
  {
    protected AssignerRegularity m_regularity;
    protected int m_regular;
    protected bool m_ignoreRegular;
    protected int m_faderIndex;
    protected bool m_ignoreMute;
    /// <summary>
    /// Keyed by regular and filled only by Update; Destroy clears it first, so Add never meets a
    /// key left from an earlier build.
    /// </summary>
    protected Dictionary<int, EventAssignerControl> m_gainControls = new Dictionary<int, EventAssignerControl>();
    protected Dictionary<int, EventAssignerControl> m_muteControls = new Dictionary<int, EventAssignerControl>();
    /// <summary>
    /// Last effective gain per regular, written by OnGainDisplayChanged and read or cleared only
    /// under m_lock.
    /// </summary>
    readonly Dictionary<int, double> m_gainValues = new Dictionary<int, double>();
    readonly Dictionary<int, bool> m_muteStates = new Dictionary<int, bool>();
    /// <summary>
    /// Regulars whose current gain and mute meet the trigger rule; the source status is true while
    /// this list holds any entry.
    /// </summary>
    readonly List<int> m_triggeredRegulars = new List<int>();
    readonly object m_lock = new object();
    /// <summary>
    /// Paths whose InUseChanged event currently has OnPathInUseChanged attached.
    /// </summary>
    readonly List<IEventManagerAccessiblePath> m_watchedPaths = new List<IEventManagerAccessiblePath>();

    public FaderEventSourceHost_Prirora( int eventRoutingId, int trackId, SeverityTraceSource debugTraceSource
    )
    : base( eventRoutingId, trackId, debugTraceSource )
    {
    }

    /// <summary>
    /// Sets the trigger threshold and its direction; the shorter constructor leaves them at 0 and
    /// false until SetPath runs.
    /// </summary>
    public FaderEventSourceHost_Prirora(
      int eventRoutingId, int trackId, SeverityTraceSource debugTraceSource, double triggerGainValue, bool triggerGainAbove
    )
    : this( eventRoutingId, trackId, debugTraceSource )
    {
      _triggerGainValue = triggerGainValue;
      _triggerGainAbove = triggerGainAbove;
    }

    protected override string DebugTracableTypeName
    {
      get
      {
        return "FaderEventSourceHost";
      }
    }

    const string GainControlIdPrefix = "FaderEventSourceHost_Gain";
    const string MuteControlIdPrefix = "FaderEventSourceHost_Mute";

    /// <summary>
    /// Threshold compared with each effective gain; OnGainPrepareChanged clamps it into the travel
    /// range of the control for m_regular.
    /// </summary>
    double _triggerGainValue;
    bool _triggerGainAbove;


    public AssignerRegularity Regularity
    {
      get
      {
        return m_regularity;
      }
    }


    public int Regular
    {
      get
      {
        return m_regular;
      }
    }



    /// <summary>
    /// Looks the path up through the EventManager's path accessor and reports whether it is in use.
    /// A path that cannot be found traces an error and gives false. The Unknown test reads the
    /// field m_regularity, so while the host is unconfigured no lookup happens and path comes back
    /// null.
    /// </summary>
    bool GetPathInUse(AssignerRegularity regularity, int regular, out IEventManagerAccessiblePath path
    )
    {
      if( this.m_regularity == AssignerRegularity.Unknown )
        path = null;
      else
      {
        path = Singleton<EventManager>.Instance.PathAccessor.GetPath( regularity, regular );

        if( path == null)
        {
          TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Failed to find Path for {0} {1}",
            regularity, regular );
        }
      }

      return path?.InUse ?? false;
    }


    /// <summary>
    /// Acts only when the sender's path is no longer reported in use: the host rebuilds its
    /// controls, then asks the EventManager to refresh the selected module.
    /// </summary>
    void OnPathInUseChanged( object sender, EventArgs e )
    {
      IEventManagerAccessiblePath changedPath = sender as IEventManagerAccessiblePath;

      if( changedPath != null && !GetPathInUse(changedPath.RegularAndRegularity.Regularity,
            changedPath.RegularAndRegularity.Regular, out var foundPath))
      {
        UpdateIfAllowed();

        Singleton<EventManager>.Instance.RequestUpdateSelectedModule( m_eventRoutingId, m_parentRoutingId );
      }
    }


    /// <summary>
    /// Rebuilds from scratch, so Destroy must run first to empty the dictionaries and detach old
    /// handlers. With m_ignoreRegular set, every regular of the regularity is tried; otherwise only
    /// m_regular is.
    /// </summary>
    protected override void Update()
    {
      Destroy();

      base.Update();

      var regulars = !m_ignoreRegular ? new[] {m_regular} : AssignerRegularityHelper.AllRegulars( m_regularity );

      foreach( int regular in regulars )
      {
        IEventManagerAccessiblePath path = null;

        // A control pair is made only when the path is in use, the regularity is known and the
        // regular is not below the regularity's minimum.
        if( GetPathInUse( m_regularity, regular, out path ) && m_regularity != AssignerRegularity.Unknown &&
            regular >= AssignerRegularityHelper.Min( m_regularity ) )
        {
          // Fader index 0 gives the function name FaderGain, index 1 gives FaderGain2, index 2
          // gives FaderGain3; the mute name below follows the same rule.
          NetworkFunctionId gainFunctionId = new NetworkFunctionId(
            $"FaderGain{( m_faderIndex == 0 ? "" : ( m_faderIndex + 1 ).ToString() )}",
            m_regularity,
            regular,
            0,
            AssignerFunctionLocation.Local );

          // The id joins the prefix and the regular, for example FaderEventSourceHost_Gain5 for
          // regular 5, so each regular gets its own control id within this routing.
          EventAssignerControl gainControl = new EventAssignerControl(
            new ControlId( GainControlIdPrefix + regular.ToString(),
              AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId ) );

          m_gainControls.Add( regular, gainControl );
          gainControl.PrepareChanged += OnGainPrepareChanged;
          gainControl.DisplayChanged += OnGainDisplayChanged;

          Assigner.TheAssigner.AssignById( gainControl, gainFunctionId );

          NetworkFunctionId muteFunctionId = new NetworkFunctionId(
            $"FaderMute{( m_faderIndex == 0 ? "" : ( m_faderIndex + 1 ).ToString() )}",
            m_regularity,
            regular,
            0,
            AssignerFunctionLocation.Local );

          EventAssignerControl muteControl = new EventAssignerControl(
            new ControlId( MuteControlIdPrefix + regular.ToString(),
              AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId ) );

          m_muteControls.Add( regular, muteControl );
          muteControl.DisplayChanged += OnMuteDisplayChanged;
          Assigner.TheAssigner.AssignById( muteControl, muteFunctionId );

          // This handler is attached for each watched path, and Destroy detaches it from each of
          // them.
          path.InUseChanged += OnPathInUseChanged;
          m_watchedPaths.Add( path );
        }
      }

      // When no path was usable, the host resets to Unknown and regular 0, and GetPathInUse then
      // skips lookups until SetPath supplies a new path.
      if( m_gainControls.Count == 0 && m_muteControls.Count == 0 )
      {
        m_regularity = AssignerRegularity.Unknown;
        m_regular = 0;
      }
    }


    /// <summary>
    /// Undoes Update: it detaches every handler Update attached and prepares each control for
    /// destruction. The value dictionaries and the triggered list are cleared under m_lock, because
    /// display callbacks write them under that same lock.
    /// </summary>
    public override void Destroy()
    {
      // Every path that was watched is detached here, including all paths of the regularity.
      foreach( var path in m_watchedPaths )
      {
        path.InUseChanged -= OnPathInUseChanged;
      }

      m_watchedPaths.Clear();


      foreach( var gain in m_gainControls.Values )
      {
        gain.DisplayChanged -= OnGainDisplayChanged;
        gain.PrepareChanged -= OnGainPrepareChanged;
        gain.PrepareForDestroy();
      }

      m_gainControls.Clear();

      foreach( var mute in m_muteControls.Values )
      {
        mute.DisplayChanged -= OnMuteDisplayChanged;
        mute.PrepareForDestroy();
      }

      m_muteControls.Clear();

      lock( m_lock )
      {
        m_triggeredRegulars.Clear();
        m_gainValues.Clear();
        m_muteStates.Clear();
      }

      base.Destroy();
    }
    /// <summary>
    /// Clamps the threshold into TravelMin..TravelMax of the control for m_regular. For example,
    /// -80 with a travel of -60..10 becomes -60. A sender missing from m_gainControls yields key 0
    /// from FirstOrDefault.
    /// </summary>
    void OnGainPrepareChanged( object sender, PrepareEventArgs e )
    {
      var control = sender as EventAssignerControl;

      int controlKey = m_gainControls
        .Where( r => r.Value
          .Equals( control ) )
        .Select( r => r.Key )
        .FirstOrDefault();

      RealPrepareEventArgs realArgs = e as RealPrepareEventArgs;

      if( control != null && realArgs != null && controlKey == m_regular )
      {
        _triggerGainValue = Math.Min( realArgs.TravelMax,
            Math.Max( realArgs.TravelMin, _triggerGainValue ) );
      }
    }


    /// <summary>
    /// Stores the effective gain under the sending control's regular, then re-evaluates that
    /// regular; UpdateStatus runs even when the args carry no real value.
    /// </summary>
    void OnGainDisplayChanged( object sender, ValueEventArgs e )
    {
      var control = sender as EventAssignerControl;

      int controlKey = m_gainControls.Where( r => r.Value.Equals( control ) ).Select( r => r.Key ).FirstOrDefault();

      DisplayRealValueEventArgs realArgs = e as DisplayRealValueEventArgs;

      if( realArgs != null && control != null )
      {
        lock( m_lock )
        {
          m_gainValues[controlKey] = realArgs.EffectiveValue; 
        }
      }

      UpdateStatus( controlKey );
    }

    /// <summary>
    /// Mute counts as on for a switch value of On or OverMomentary, or for a LED value of On; any
    /// other args store false.
    /// </summary>
    void OnMuteDisplayChanged( object sender, ValueEventArgs e )
    {
      var control = sender as EventAssignerControl;

      int controlKey = m_muteControls.Where( r => r.Value.Equals( control ) ).Select( r => r.Key ).FirstOrDefault();

      SwitchValueEventArgs controlArgs = e as SwitchValueEventArgs;
      LedValueEventArgs ledArgs = e as LedValueEventArgs;

      bool status = false;

      if( controlArgs != null )
      {
        if( controlArgs.SwitchValue == SwitchEventType.On ||
            controlArgs.SwitchValue == SwitchEventType.OverMomentary )
        {
          status = true;
        }
      }
      else if( ledArgs != null )
      {
        if( ledArgs.LedStatus == LedStatus.On )
        {
          status = true;
        }
      }


      if( control != null )
      {
        lock( m_lock )
        {
          m_muteStates[controlKey] = status; 
        }
      }

      UpdateStatus( controlKey );
    }

    /// <summary>
    /// Re-decides one regular: it is removed from the triggered list and added back only when both
    /// a gain and a mute state are known and the rule holds. Unmuted, or with mute ignored, above
    /// mode triggers at gain &gt;= threshold and below mode at gain &lt; threshold. Muted with mute
    /// respected triggers only in below mode. With threshold -50 in below mode, an unmuted gain of
    /// -60 triggers, and so does a muted gain of -40.
    /// </summary>
    void UpdateStatus( int controlKey )
    {
      bool finalStatus = false;

      lock( m_lock )
      {
        m_triggeredRegulars.Remove( controlKey );


        if( m_gainValues.ContainsKey( controlKey ) && m_muteStates.ContainsKey( controlKey ) )
        {
          double levelHolder = m_gainValues[controlKey];
          bool statusHolder = m_muteStates[controlKey];

          if( m_ignoreMute || !statusHolder )
          {
            if( _triggerGainAbove
              ? levelHolder >= _triggerGainValue
              : levelHolder < _triggerGainValue )
            {
              m_triggeredRegulars.Add( controlKey );
            }
          }
          else if( !m_ignoreMute && !_triggerGainAbove )
          {
            m_triggeredRegulars.Add( controlKey );
          }

        }
        // Any triggered regular makes the whole source true.
        finalStatus = m_triggeredRegulars.Count > 0;
      }

      SetCurrentStatus( finalStatus
        ? BoolValueEventArgs.True
        : BoolValueEventArgs.False );
    }

    /// <summary>
    /// Stores the trigger and the path, then rebuilds through UpdateIfAllowed; callers set fader
    /// index and flags before this so the rebuild uses them.
    /// </summary>
    protected void SetPath( AssignerRegularity regularity, int regular, double triggerGainValue, bool triggerGainAbove )
    {
      _triggerGainValue = triggerGainValue;
      _triggerGainAbove = triggerGainAbove;

      this.m_regular = regular;
      this.m_regularity = regularity;

      UpdateIfAllowed();
    }


    /// <summary>
    /// Fader settings are applied after the base configuration; a memento of another type leaves
    /// them as they were.
    /// </summary>
    public override void ConfigureFromMemento( EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport )
    {
      base.ConfigureFromMemento( memento, owner, isFromFileImport );

      var faderMemento = memento as FaderEventSourceHostMemento_Prirora;


      if( faderMemento != null )
      {
        m_faderIndex = faderMemento.FaderIndex;
        m_ignoreMute = faderMemento.IgnoreMute;
        m_ignoreRegular = faderMemento.IgnoreRegular;
        SetPath( faderMemento.Regularity, faderMemento.Regular, faderMemento.TriggerGainValue, faderMemento.TriggerGainAbove );
      }
    }

    public override void ConfigureFromEventArgs( EventModuleSettingsValueEventArgs args, Event owner )
    {
      base.ConfigureFromEventArgs( args, owner );

      FaderEventSourceSettingsValueEventArgs faderArgs = args as FaderEventSourceSettingsValueEventArgs;


      if( faderArgs != null )
      {
        m_faderIndex = faderArgs.FaderIndex;
        m_ignoreMute = faderArgs.IgnoreMute;
        m_ignoreRegular = faderArgs.IgnoreRegular;

        SetPath( faderArgs.Regularity, faderArgs.Regular, faderArgs.TriggerGainValue, faderArgs.TriggerGainAbove );
      }
    }

    /// <summary>
    /// Writes the same fields that ConfigureFromMemento reads back, so regularity, regular, flags,
    /// fader index and trigger survive a round trip.
    /// </summary>
    public override EventModuleHost.EventModuleHostMemento CreateMemento()
    {
      return new FaderEventSourceHostMemento_Prirora( m_eventRoutingId, m_parentRoutingId, m_regularity,
        m_regular, m_ignoreRegular, m_faderIndex, m_ignoreMute, _triggerGainValue, _triggerGainAbove, SourceStatusIsIgnored );
    }
    public override EventModuleSettingsValueEventArgs CollateEventArgs()
    {
      return new FaderEventSourceSettingsValueEventArgs( m_eventRoutingId, m_parentRoutingId, IsEnabled,
        CurrentStatusBool, m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_ignoreMute, _triggerGainValue,
        _triggerGainAbove, SourceStatusIsIgnored );
    }

    /// <summary>
    /// Serialised with protobuf, where member numbers 1 to 7 identify fields on the wire;
    /// renumbering them would stop stored mementos from loading correctly.
    /// </summary>
    [ProtoContract]
    public class FaderEventSourceHostMemento_Prirora : EventSourceHostMemento
    {
      [ProtoMember(1)]
      readonly AssignerRegularity m_regularity;
      [ProtoMember(2)]
      readonly int m_regular;
      [ProtoMember(3)]
      readonly bool m_ignoreRegular;
      [ProtoMember(4)]
      readonly int m_faderIndex;
      [ProtoMember(5)]
      readonly bool m_ignoreMute;
      [ProtoMember(6)]
      readonly double m_triggerGainValue;
      [ProtoMember(7)]
      readonly bool m_triggerGainAbove;
      /// <summary>
      /// Parameterless constructor for the protobuf deserialiser.
      /// </summary>
      public FaderEventSourceHostMemento_Prirora() { }


      public FaderEventSourceHostMemento_Prirora(
        int eventRoutingId, int trackId, AssignerRegularity regularity, int regular,
        bool ignoreRegular, int faderIndex, bool ignoreMute, double triggerGainValue,
        bool triggerGainAbove, bool sourceIsIgnored
      )
      : base( eventRoutingId, trackId, sourceIsIgnored, false, false )
      {
        m_regularity = regularity;
        m_regular = regular;
        m_ignoreRegular = ignoreRegular;
        m_faderIndex = faderIndex;
        m_ignoreMute = ignoreMute;
        m_triggerGainValue = triggerGainValue;
        m_triggerGainAbove = triggerGainAbove;
      }

      public AssignerRegularity Regularity
      {
        get
        {
          return m_regularity;
        }
      }

      public int Regular
      {
        get
        {
          return m_regular;
        }
      }

      public bool IgnoreRegular
      {
        get
        {
          return m_ignoreRegular;
        }
      }

      public int FaderIndex
      {
        get
        {
          return m_faderIndex;
        }
      }

      public bool IgnoreMute
      {
        get
        {
          return m_ignoreMute;
        }
      }

      public double TriggerGainValue
      {
        get
        {
          return m_triggerGainValue;
        }
      }

      public bool TriggerGainAbove
      {
        get
        {
          return m_triggerGainAbove;
        }
      }
    }
  }
}
