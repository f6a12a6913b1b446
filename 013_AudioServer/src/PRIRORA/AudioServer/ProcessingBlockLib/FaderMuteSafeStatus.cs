#region Using Directives

using PRIRORA.NetworkTypes;
using AudioServer;

#endregion //Using Directives

// ReSharper disable once CheckNamespace
namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    /// <summary>
    /// Fader Mute Safe status
    /// </summary>
    public class FaderMuteSafeStatus
    {
        public enum FaderMuteSafeStateType
        {
            RemoteTracking = 0,
            SafeMute = 1,
            SafeUnMute = 2
        } ;

        /// <summary>
        ///     default ctor
        /// </summary>
        public FaderMuteSafeStatus()
        {
            ResetSafeState();
        }


        /// <summary>
        /// Safe mute state property
        /// </summary>
        public FaderMuteSafeStateType FaderMuteSafeState { get; set; }




        /// <summary>
        /// Next mute safe state type.
        /// </summary>
        /// <returns>next state time</returns>
        public FaderMuteSafeStateType NextState()
        {
            // Steps through RemoteTracking, SafeMute, SafeUnMute and back to RemoteTracking. For
            // example, from SafeUnMute (2) the next value is 3, which is out of range and wraps to
            // 0.
            int nextState = (int) FaderMuteSafeState + 1;
            FaderMuteSafeStateType value = (FaderMuteSafeStateType) nextState;
            FaderMuteSafeState = (FaderMuteSafeStateType) nextState;

            // The out-of-range value is briefly stored in the property before being replaced here,
            // so readers see only values 0 to 2 once this returns.
            if (value > FaderMuteSafeStateType.SafeUnMute)
            {
                FaderMuteSafeState = FaderMuteSafeStateType.RemoteTracking;
            }

            return FaderMuteSafeState;
        }


        /// <summary>
        ///     Is the local group safe suspended state.
        /// </summary>
        /// <returns>yes/no</returns>
        public bool IsInAGroupSuspendState()
        {
            // Either safe state counts as suspended from the group; only RemoteTracking follows
            // the group.
            return (FaderMuteSafeStateType.SafeMute == FaderMuteSafeState) ||
                   (FaderMuteSafeStateType.SafeUnMute == FaderMuteSafeState);
        }


        /// <summary>
        ///     Reset the safe mute state
        /// </summary>
        public void ResetSafeState()
        {
            FaderMuteSafeState = FaderMuteSafeStateType.RemoteTracking;
        }


        /// <summary>
        /// Quick check on safed state to avoid a long if statement everywhere.
        /// </summary>
        public bool IsSafeMuted
        {
            get { return FaderMuteSafeState == FaderMuteSafeStateType.SafeMute; }
        }
    }
}
