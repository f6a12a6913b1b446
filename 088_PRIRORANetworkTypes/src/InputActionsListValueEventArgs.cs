/*
 * Carries the input actions for one cue, with a set of routing ids. The constructor turns the
 * action list into a dictionary keyed by each action's position in that list and leaves out null
 * entries, so receivers can tell which slots hold an action. It reports itself as not immutable
 * because the dictionary and array are exposed directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class InputActionsListValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable { get { return false; } }
        //fields
        public const int UnconfiguredRoutingUid = -1;
        [DataMember]
        [ProtoMember(1)]
        private int m_cueUniqueId;

        /// <summary>
        /// Keys are positions in the constructor's list, not action ids, and can have gaps.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private Dictionary<int, InputActionEventArgs> m_inputActions;

        [DataMember]
        [ProtoMember(3)]
        private readonly int[] m_routingUids;

        //Constructors
        public InputActionsListValueEventArgs(int cueUniqueId, List<InputActionEventArgs> inputActions, int[] routingUids)
        {
            this.m_cueUniqueId = cueUniqueId;
            this.m_inputActions = new Dictionary<int, InputActionEventArgs>();

            // For [a, null, b] the keys are 0 and 2, so each action keeps its position and the
            // empty slot is simply missing. A null list throws at Count.
            for (int i = 0; i < inputActions.Count; i++)
            {
                var inputAction = inputActions[i];
                if (inputAction != null)
                {
                    this.m_inputActions.Add(i, inputAction);
                }
            }
            // The array is stored as the caller's instance, not copied.
            this.m_routingUids = routingUids;
        }

        public InputActionsListValueEventArgs() : base()
        {
            this.m_inputActions = new Dictionary<int, InputActionEventArgs>();
            // An empty array, not null, so RoutingUids can be read without a null check.
            this.m_routingUids = Array.Empty<int>(); ;
        }

        //Getters
        public int CueUniqueId { get { return m_cueUniqueId; } }
        public Dictionary<int, InputActionEventArgs> InputActions { get { return m_inputActions; } }
        public int[] RoutingUids { get { return m_routingUids; } }
        

    }
}
