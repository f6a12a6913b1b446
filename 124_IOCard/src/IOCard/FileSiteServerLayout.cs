namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming
    internal enum FileSiteServerLayout
    {
        /// <summary>
        /// The name strings of these members are used as parameter names.
        /// </summary>
        Gain = 0,
        AchievedGain,
    }
}
