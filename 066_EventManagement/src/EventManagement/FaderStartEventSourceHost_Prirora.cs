/*
 * Narrows the fader source to a fixed trigger at -50, whose direction comes from the fader start
 * action: MuteOff triggers at or above -50, any other action below it. Configuration from a
 * memento or settings args sets the fader index and mute flag, then the path, and forces a rebuild
 * when only the fader index changed. Its memento and settings carry no trigger values or
 * ignore-regular flag, since the trigger follows from the action.
 */
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement {
  class FaderStartEventSourceHost_Prirora : FaderEventSourceHost_Prirora {

    protected FaderStartAction _faderStartAction;

    /// <summary>
    /// Hands the base a threshold of -50 and above mode exactly when the action is MuteOff.
    /// </summary>
    public FaderStartEventSourceHost_Prirora( int eventRoutingId, int trackId, SeverityTraceSource debugTraceSource,
      FaderStartAction faderStartAction )
      : base( eventRoutingId, trackId, debugTraceSource, -50, faderStartAction == FaderStartAction.MuteOff ) {
      _faderStartAction = faderStartAction;
    }


    protected override string DebugTracableTypeName { get { return "FaderStartEventSourceHost"; } }


    /// <summary>
    /// Rebuilds only when regularity or regular differs, so setting the same path again does
    /// nothing.
    /// </summary>
    public void SetPath( AssignerRegularity regularity, int regular ) {
      if( this.m_regularity != regularity || this.m_regular != regular ) {
        SetPath( regularity, regular,
          -50, _faderStartAction == FaderStartAction.MuteOff );
      }
    }

    public override void ConfigureFromMemento( EventModuleHostMemento memento, Event owner, bool isFromFileImport ) {
      base.ConfigureFromMemento( memento, owner, isFromFileImport );

      var faderStartMemento = memento as FaderStartEventSourceHostMemento_Prirora;


      if( faderStartMemento != null ) {
        // Computed before the fields are overwritten, because it compares the old fader index with
        // the new one while the path stays the same.
        bool faderOnlyChanged = m_faderIndex != faderStartMemento.FaderIndex && m_regularity == faderStartMemento.Regularity && m_regular == faderStartMemento.Regular;
        m_faderIndex = faderStartMemento.FaderIndex;
        m_ignoreMute = faderStartMemento.IgnoreMute;
        // If the path is unchanged, SetPath does nothing, so a new fader index alone rebuilds here.
        SetPath( faderStartMemento.Regularity, faderStartMemento.Regular );
        if( faderOnlyChanged )
          UpdateIfAllowed();
      }
    }

    public override void ConfigureFromEventArgs( EventModuleSettingsValueEventArgs args, Event owner ) {
      base.ConfigureFromEventArgs( args, owner );

      FaderStartEventSourceSettingsValueEventArgs faderStartArgs = args as FaderStartEventSourceSettingsValueEventArgs;


      if( faderStartArgs != null ) {
        bool faderOnlyChanged = m_faderIndex != faderStartArgs.FaderIndex && m_regularity == faderStartArgs.Regularity && m_regular == faderStartArgs.Regular;
        m_faderIndex = faderStartArgs.FaderIndex;
        m_ignoreMute = faderStartArgs.IgnoreMute;
        SetPath( faderStartArgs.Regularity, faderStartArgs.Regular );
        if( faderOnlyChanged )
          UpdateIfAllowed();
      }
    }

    public override EventModuleHost.EventModuleHostMemento CreateMemento() {
      return new FaderStartEventSourceHostMemento_Prirora( m_eventRoutingId, m_parentRoutingId, m_regularity,
        m_regular, m_faderIndex, m_ignoreMute, SourceStatusIsIgnored );
    }
    public override EventModuleSettingsValueEventArgs CollateEventArgs() {
      return new FaderStartEventSourceSettingsValueEventArgs( m_eventRoutingId, m_parentRoutingId, IsEnabled,
        CurrentStatusBool, m_regularity, m_regular, m_faderIndex, m_ignoreMute, SourceStatusIsIgnored );
    }
    /// <summary>
    /// A duplicate carries regularity Unknown, regular 0 and fader index 0, so it starts without a
    /// path while keeping the mute flag and enabled state.
    /// </summary>
    public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication() {
      return new FaderStartEventSourceSettingsValueEventArgs( m_eventRoutingId, m_parentRoutingId, IsEnabled,
        CurrentStatusBool, AssignerRegularity.Unknown, 0, 0, m_ignoreMute, SourceStatusIsIgnored );
    }

    /// <summary>
    /// Protobuf member numbers 1 to 4 fix the wire layout that stored mementos are read with.
    /// </summary>
    [ProtoContract]
    public class FaderStartEventSourceHostMemento_Prirora : EventSourceHostMemento {
      [ProtoMember( 1 )]
      readonly AssignerRegularity m_regularity;
      [ProtoMember( 2 )]
      readonly int m_regular;
      [ProtoMember( 3 )]
      readonly int m_faderIndex;
      [ProtoMember( 4 )]
      readonly bool m_ignoreMute;

      public FaderStartEventSourceHostMemento_Prirora() { }

      public FaderStartEventSourceHostMemento_Prirora( int eventRoutingId, int trackId, AssignerRegularity regularity, int regular, int faderIndex, bool ignoreMute,
        bool sourceIsIgnored ) : base( eventRoutingId, trackId, sourceIsIgnored, false, false ) {
        m_regularity = regularity;
        m_regular = regular;
        m_faderIndex = faderIndex;
        m_ignoreMute = ignoreMute;
      }

      public AssignerRegularity Regularity { get { return m_regularity; } }
      public int Regular { get { return m_regular; } }
      public int FaderIndex { get { return m_faderIndex; } }
      public bool IgnoreMute { get { return m_ignoreMute; } }
    }

  }
}
