namespace PRIRORA.OscControl
{
    /// <summary>
    /// An interface for an OSC function that can have its state reset for reuse.
    /// </summary>
    public interface IOscReusableFunction
    {
        /// <summary>
        /// Resets this function back into a default state. Can be used to quickly reconfigure this function's behaviour.
        /// </summary>
        void ResetForReuse();
        
        /// <summary>
        /// Configures the function for reuse with a fresh <see cref="OscParameterSettings"/> object.
        /// </summary>
        void ConfigureForReuse(OscParameterSettings oscParameterSettings);
    }
}
