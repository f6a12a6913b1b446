namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    /// <summary>
    /// The side of routing an I/O sits on: a source feeds routes, a destination receives them.
    /// An input of a device is a source on the network and an output a destination. Any (also read as
    /// Both) stands for both sides (a filter that takes either, or an address above the I/O level); None is
    /// the unset value.
    /// </summary>
    public enum IoStyle
    {
        None = 0,
        Source = 1,
        Destination = 2,
        Any = Source | Destination,
        Both = Any,
        Input = Source,
        Output = Destination,
    }
}
