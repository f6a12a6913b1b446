namespace AudioServer
{
    /// <summary>
    /// The shape part of a dynamics filter type (written from its callers, the dynamics filter
    /// shape selectors): in the order of DynamicsFilterType's shapes.
    /// </summary>
    internal enum DynamicsFilterShape
    {
        LowPass,
        HighPass,
        BandPass,
        BandStop
    }
}
