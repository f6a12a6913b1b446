using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// An Assigner wrapper class for an action taking RemoteMachineCommandValueEventArgs. Incoming command values
    /// that carry command data are passed on to the action.
    /// </summary>
    public class ConnectivityCommandAssignerFunction : ConnectivityAssignerFunction
    {
        /// <summary>
        /// May be null, in which case incoming commands are dropped.
        /// </summary>
        private readonly Action<RemoteMachineCommandValueEventArgs> _action;

        public ConnectivityCommandAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
                                                   Action<RemoteMachineCommandValueEventArgs> connectivityAction) : base(name, regularity, regular, index)
        {
            _action = connectivityAction;
        }

        /// <summary>
        /// Only RemoteMachineCommandValueEventArgs with non-null CommandData reach the action. Any
        /// other value type, or a command without data, is ignored silently.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            if (e is RemoteMachineCommandValueEventArgs commandValueArgs)
            {
                if (commandValueArgs.CommandData != null)
                {
                    _action?.Invoke(commandValueArgs);
                }
            }
        }
    }
}
