namespace AudioServer
{
    /// <summary>
    /// The slope part of a low or high pass dynamics filter type (written from its callers, the
    /// dynamics filter slope selectors): in the order of DynamicsFilterType's slopes.
    /// </summary>
    internal enum DynamicsFilterSlope
    {
        TwelveDb,
        EighteenDb,
        TwentyFourDb
    }
}
