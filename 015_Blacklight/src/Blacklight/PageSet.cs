namespace Blacklight
{
    using PRIRORA.Blacklight;
    using PRIRORA.IODevice;

    /// <summary>
    /// Represents an IBlacklightEnvironment instance that does not support reading the sample rate status.
    /// </summary>
    internal abstract class PageSet : IBlacklightEnvironment
    {
        SampleRateStatus IBlacklightEnvironment .SampleRateStatus
        {
            get
            {
                // Always throws, so callers must not read the sample rate through this type.
                throw new System.NotSupportedException();
            }
        }
    }

}
