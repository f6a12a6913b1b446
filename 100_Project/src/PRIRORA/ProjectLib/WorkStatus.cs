namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Unknown is the first member, so an unset status reads as Unknown.
    /// </summary>
    public enum WorkStatus
    {
        Unknown,
        Started,
        Finished,
        Error,
        Cancelled,
    }
}
