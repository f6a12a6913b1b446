/*
 * Collects a recorder number and a rehearse mode state that may arrive separately, each starting
 * unset as null; IsComplete is true once both have been set.
 */
using System;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
    class RecorderRehearseModeState
    {
        Nullable<int> recorderNumber;
        Nullable<bool> rehearseModeState;

        public RecorderRehearseModeState() { }

        public bool IsComplete
        {
            get
            {
                return RecorderNumber.HasValue && RehearseModeState.HasValue;
            }
        }

        /// <summary>
        /// Returns whether the state was already set, so true means this call completed the pair;
        /// calling again simply overwrites the number. SetRehearseModeState mirrors this for the
        /// other half.
        /// </summary>
        public bool SetRecorderNumber(int number)
        {
            RecorderNumber = number;
            return RehearseModeState.HasValue;
        }

        public bool SetRehearseModeState(bool state)
        {
            RehearseModeState = state;
            return RecorderNumber.HasValue;
        }

        public Nullable<int> RecorderNumber
        {
            get
            {
                return recorderNumber;
            }
            private set
            {
                recorderNumber = value;
            }
        }

        public Nullable<bool> RehearseModeState
        {
            get
            {
                return rehearseModeState;
            }
            private set
            {
                rehearseModeState = value;
            }
        }
    }
}
