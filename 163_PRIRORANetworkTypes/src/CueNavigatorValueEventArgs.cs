/*
 * Carries a snapshot of the cue navigator state as one message: which cues are current, selected,
 * next and previewed, the full cue list, the bypass and group flags and the lock mode. The type is
 * read-only after construction: the full constructor fills every field, and the properties hand
 * the stored values back. It inherits its serialization wiring from
 * AutomationDisplayValueEventArgs, which registers it as a subtype, and each field carries a fixed
 * protobuf tag and a DataMember mark. ToString adds a short summary that maps the current and
 * selected ids to positions in the cue list.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract()]
    [DataContract]
    public class CueNavigatorValueEventArgs : AutomationDisplayValueEventArgs
    {
        #region Private Members
        /// <summary>
        /// The current and selected ids are matched against CueValueEventArgs.UniqueId, as ToString
        /// shows, so they are cue identities and not list positions.
        /// </summary>
        [DataMember, ProtoMember(01)] private Int32              m_currentCueId = 0;
        [DataMember, ProtoMember(02)] private Int32              m_selectedCueId = 0;
        /// <summary>
        /// Nullable, so a message can say there is no next cue. It starts at null, so a message
        /// that carries no value is read as "no next cue".
        /// </summary>
        [DataMember, ProtoMember(03)] private Int32?              m_nextCueId = null;
        [DataMember, ProtoMember(04)] private Boolean              m_currentHasChanges = false;
        /// <summary>
        /// Tag numbers are the wire identity of each field. They follow the field order, not the
        /// constructor's parameter order, and renumbering one would make existing serialized
        /// messages read into the wrong field.
        /// </summary>
        [DataMember, ProtoMember(05)] private List<CueValueEventArgs>  m_cueList;
        [DataMember, ProtoMember(06)] private Boolean              m_allSkipped = false;
        [DataMember, ProtoMember(07)] private Boolean              m_skipBypass = false;
        [DataMember, ProtoMember(08)] private Boolean              m_bypassTriggerTimes = false;
        /// <summary>
        /// This field has no initializer, so it and m_bypassOutputActions stay null when the
        /// parameterless constructor is used.
        /// </summary>
        [DataMember, ProtoMember(09)] private Boolean []              m_bypassInputActions;
        [DataMember, ProtoMember(10)] private Boolean              m_crossfadeBypass = false;
        [DataMember, ProtoMember(11)] private Boolean              m_groupEditBypass = false;
        [DataMember, ProtoMember(12)] private Boolean []              m_bypassOutputActions;
        [DataMember, ProtoMember(13)] private Boolean              m_transitionBypass = false;
        [DataMember, ProtoMember(14)] private Boolean              m_currentCuesGroupActive = false;
        [DataMember, ProtoMember(15)] private List<Boolean>             m_groupActiveStates;
        [DataMember, ProtoMember(16)] private Boolean              m_groupEditAll = false;
        [DataMember, ProtoMember(17)] private Boolean              m_goBypass = false;
        [DataMember, ProtoMember(18)] private Boolean              m_sceneIdBypass = false;
        /// <summary>
        /// The lock mode stays at the enum default, and the three preview fields stay at 0 and
        /// false, unless the full constructor sets them.
        /// </summary>
        [DataMember, ProtoMember(19)] private CueLockMode              m_lockMode;
        [DataMember, ProtoMember(20)] private Int32              m_previewSelectedCueId;
        [DataMember, ProtoMember(21)] private Int32              m_previewActiveCueId;
        [DataMember, ProtoMember(22)] private Boolean              m_previewModeActive;
        #endregion

        #region Methods
        /// <summary>
        /// Stores every argument as given. The lists and arrays are kept by reference, not copied,
        /// so later changes by the caller show through the properties. Null may be passed for any
        /// reference argument, but ToString then needs a non-null cueList.
        /// </summary>
        public CueNavigatorValueEventArgs ( Int32 currentCueId, Int32 selectedCueId,
                                            Nullable<Int32> nextCueId,
                                            Boolean currentHasChanges,
                                            List<CueValueEventArgs> cueList,
                                            Boolean goBypass,
                                            Boolean allSkipped,
                                            Boolean skipBypass,
                                            Boolean bypassTriggerTimes,
                                            Boolean [] bypassInputActions,
                                            Boolean crossfadeBypass,
                                            Boolean groupEditBypass,
                                            Boolean [] bypassOutputActions,
                                            Boolean transitionBypass,
                                            Boolean currentCuesGroupActive,
                                            List<Boolean> groupActiveStates,
                                            Boolean groupEditAll,
                                            Boolean sceneIdBypass,
                                            CueLockMode lockMode,
                                            Int32 previewSelectedCueId,
                                            Int32 previewActiveCueId,
                                            Boolean previewModeActive )
        {
            m_currentCueId = currentCueId;
            m_selectedCueId = selectedCueId;
            m_nextCueId = nextCueId;
            m_currentHasChanges = currentHasChanges;
            m_cueList = cueList;
            m_goBypass = goBypass;
            m_allSkipped = allSkipped;
            m_skipBypass = skipBypass;
            m_bypassTriggerTimes = bypassTriggerTimes;
            m_bypassInputActions = bypassInputActions;
            m_crossfadeBypass = crossfadeBypass;
            m_groupEditBypass = groupEditBypass;
            m_bypassOutputActions = bypassOutputActions;
            m_transitionBypass = transitionBypass;
            m_currentCuesGroupActive = currentCuesGroupActive;
            m_groupActiveStates = groupActiveStates;
            m_groupEditAll = groupEditAll;
            m_sceneIdBypass = sceneIdBypass;
            m_lockMode = lockMode;
            m_previewSelectedCueId = previewSelectedCueId;
            m_previewActiveCueId = previewActiveCueId;
            m_previewModeActive = previewModeActive;
        }

        /// <summary>
        /// Only the two lists get empty instances here. The two Boolean arrays stay null and every
        /// other field keeps its default, so CurrentCueId and SelectedCueId start at 0 and
        /// NextCueId starts at null.
        /// </summary>
        public CueNavigatorValueEventArgs()
        {
            m_cueList = new List<CueValueEventArgs>();
            m_groupActiveStates = new List<bool>();
        }
        #endregion

        #region Properties
        public Int32 CurrentCueId
        {
            get { return m_currentCueId; }
        }

        public Int32 SelectedCueId
        {
            get { return m_selectedCueId; }
        }

        /// <summary>
        /// Null means there is no next cue, so HasValue must be checked before Value is read.
        /// </summary>
        public Nullable<Int32> NextCueId
        {
            get { return m_nextCueId; }
        }

        public Boolean CurrentHasChanges
        {
            get { return m_currentHasChanges; }
        }

        /// <summary>
        /// Returns the stored list itself, so a receiver that edits it edits this message.
        /// </summary>
        public List<CueValueEventArgs> CueList
        {
            get { return m_cueList; }
        }

        public Boolean AllSkipped
        {
            get { return m_allSkipped; }
        }

        public Boolean SkipBypass
        {
            get { return m_skipBypass; }
        }

        public Boolean BypassTriggerTimes
        {
            get { return m_bypassTriggerTimes; }
        }

        /// <summary>
        /// May be null when the instance was built by the parameterless constructor.
        /// </summary>
        public Boolean [] BypassInputActions
        {
            get { return m_bypassInputActions; }
        }

        public Boolean CrossfadeBypass
        {
            get { return m_crossfadeBypass; }
        }

        public Boolean GroupEditBypass
        {
            get { return m_groupEditBypass; }
        }

        public Boolean [] BypassOutputActions
        {
            get { return m_bypassOutputActions; }
        }

        public Boolean TransitionBypass
        {
            get { return m_transitionBypass; }
        }

        public Boolean CurrentCuesGroupActive
        {
            get { return m_currentCuesGroupActive; }
        }

        public List<Boolean> GroupActiveStates
        {
            get { return m_groupActiveStates; }
        }

        public Boolean GroupEditAll
        {
            get { return m_groupEditAll; }
        }

        public Boolean GoBypass { get { return m_goBypass; } }

        public Boolean SceneIdBypass { get { return m_sceneIdBypass; } }

        public CueLockMode LockMode { get { return m_lockMode; } }

        public Int32 PreviewSelectedCueId
        {
            get { return m_previewSelectedCueId; }
        }

        public Int32 PreviewActiveCueId
        {
            get { return m_previewActiveCueId; }
        }

        public Boolean PreviewModeActive
        {
            get { return m_previewModeActive; }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Reports positions, not ids. With cues whose UniqueIds are 7, 9 and 12 and a CurrentCueId
        /// of 9, the text reads Cur Cue: 1. An id that is not in the list reads as -1 because
        /// FindIndex finds no match. Each search scans the list from the start, and CueList must
        /// not be null.
        /// </summary>
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder( base.ToString() );
            builder.Append( " [" );
            builder.Append( "No. of Cues:" );
            builder.Append( CueList.Count );
            builder.Append( " Cur Cue: " );
            builder.Append( CueList.FindIndex( delegate ( CueValueEventArgs a ) { return a.UniqueId == this.CurrentCueId; } ) );
            builder.Append( " Sel Cue: " );
            builder.Append( CueList.FindIndex( delegate ( CueValueEventArgs a ) { return a.UniqueId == this.SelectedCueId; } ) );
            builder.Append( "]" );
            return builder.ToString();
        }
        #endregion
    }
}
