/*
 * Carries a cue's unique id, its input actions and a set of routing uids as a serialisable
 * ValueEventArgs. The constructor turns the action list into a dictionary keyed by each action's
 * position and drops null entries, so positions survive even when there are gaps.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class InputActionsListValueEventArgs : ValueEventArgs
    {
        public const int UnconfiguredRoutingUid = -1;
        [ProtoMember(1), DataMember]
        int m_cueUniqueId;

        [ProtoMember(2), DataMember]
        Dictionary<int, InputActionEventArgs> m_inputActions;

        [ProtoMember(3), DataMember]
        readonly int[] m_routingUids;

        public InputActionsListValueEventArgs(int cueUniqueId,
                                              List<InputActionEventArgs> inputActions,
                                              int[] routingUids)
        {
            m_cueUniqueId = cueUniqueId;
            m_inputActions = new Dictionary<int, InputActionEventArgs>();
            // inputActions must not be null, since Count is read straight away. An input of [a,
            // null, b] becomes {0: a, 2: b}, so keys are list indexes and not a packed count.
            for (var i = 0; i < inputActions.Count; i++)
            {
                var inputAction = inputActions[i];
                if (inputAction != null)
                {
                    m_inputActions.Add(i, inputAction);
                }
            }
            // The array is stored as given, without a copy, so later changes the caller makes to
            // it are visible through RoutingUids.
            m_routingUids = routingUids;
        }

        public InputActionsListValueEventArgs()
        {
            //Deserialisation
            m_inputActions = new Dictionary<int, InputActionEventArgs>();
            m_routingUids = new int[0];
        }

        public int CueUniqueId
        {
            get { return m_cueUniqueId; }
        }

        public Dictionary<int, InputActionEventArgs> InputActions
        {
            get { return m_inputActions; }
        }

        public int[] RoutingUids => m_routingUids;
    }
}
