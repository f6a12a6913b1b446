namespace PRIRORA.SolraLor.Snapshotting
{
    /// <summary>
    /// A host of a snapshot and the host registered now that it maps to (unset when none is).
    /// </summary>
    public sealed class SnapshottedHost
    {
        public SnapshottedHost(HostID snapshotHostId, string name, HostID registeredHostId)
        {
            SnapshotHostId = snapshotHostId;
            Name = name;
            RegisteredHostId = registeredHostId;
        }

        public HostID SnapshotHostId { get; private set; }

        public string Name { get; private set; }

        public HostID RegisteredHostId { get; private set; }

        public bool IsRegistered
        {
            get { return RegisteredHostId.IsSet; }
        }
    }
}
