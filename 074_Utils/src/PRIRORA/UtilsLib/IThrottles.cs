namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Decides whether a repeated action (typically a trace message) should be held back.
    /// </summary>
    public interface IThrottles
    {
        /// <summary>Records one occurrence and returns true when it should be suppressed.</summary>
        bool ShouldThrottle();

        /// <summary>Forgets every occurrence recorded so far.</summary>
        void ResetState();
    }
}
