namespace AudioServer
{
    /// <summary>
    /// The two inputs of a signal switcher (written from its callers: the switcher block keeps one
    /// source per value, in this order, and the auto switch falls back from A to B).
    /// </summary>
    internal enum SignalSwitcherInputType
    {
        InputA,
        InputB
    }
}
