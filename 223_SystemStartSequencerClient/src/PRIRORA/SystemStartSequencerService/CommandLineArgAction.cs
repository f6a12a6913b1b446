namespace PRIRORA.SystemStartSequencerService
{
    /// <summary>What to do with a command line argument of an application the supervisor starts.</summary>
    public enum CommandLineArgAction
    {
        Add,
        Remove
    }
}
