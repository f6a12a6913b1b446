using System;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    /// <summary>
    /// What a routing message asks for (RoutingValueEventArgs.Operations, or a command's
    /// parameter): flags that the sender combines and the receiver tests with HasFlag.
    /// </summary>
    [Flags]
    public enum Operations
    {
        None = 0,
        Create = 1 << 0,
        Add = 1 << 1,
        Clear = 1 << 2,
        Delete = 1 << 3,
        DeleteAll = 1 << 4,
        DeleteWithSubject = 1 << 5,
        MakeRoute = 1 << 6,
        MakeRoutes = 1 << 7,
        UnmakeRoutes = 1 << 8,
        UnmakeAllSubjects = 1 << 9,
        TriggerOutputs = 1 << 10,
        CloseClient = 1 << 11,
        ResolveString = 1 << 12,
        Push = 1 << 13,
        Exhaustive = 1 << 14,
        CanMemoize = 1 << 15,
    }
}
