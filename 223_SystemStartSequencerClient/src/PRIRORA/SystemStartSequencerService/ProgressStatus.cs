namespace PRIRORA.SystemStartSequencerService
{
    /// <summary>The state of an application as the supervisor sees it.</summary>
    public enum ProgressStatus
    {
        Running,
        Finished,
        Faulted,
        Zombie
    }
}
