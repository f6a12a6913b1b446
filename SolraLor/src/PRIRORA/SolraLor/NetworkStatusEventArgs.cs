namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Tells of an entity gone online or offline.
    /// </summary>
    public class NetworkStatusEventArgs<T> : IdEventArgs<T>
    {
        public NetworkStatusEventArgs(T id, NetworkStatus status)
            : base(id)
        {
            Status = status;
        }

        public NetworkStatus Status { get; private set; }
    }
}
