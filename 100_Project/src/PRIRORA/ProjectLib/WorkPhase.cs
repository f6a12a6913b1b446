namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// None is the first member, so an unset phase reads as None.
    /// </summary>
    public enum WorkPhase
    {
        None,
        MainWorkPhase,
        ErrorRecoveryPhase,
        CancelRecoveryPhase,
    }
}
