namespace PRIRORA.DanteStageBox
{
    /// <summary>
    /// A handy class for containing the set of possible operating levels for the <see cref="DanteStageBoxDevice.OperatingLevel"/> attribute.
    /// </summary>
    public static class OperatingLevels
    {
        /// <summary>
        /// Values hands out a copy, so callers cannot alter this array. OperatingLevelsAttribute
        /// lists the same five levels, and the two lists must match.
        /// </summary>
        static readonly int[] s_vals = { 15, 18, 20, 22, 24 };

        /// <summary>
        /// Gets the set of available operating level options for the <see cref="DanteStageBoxDevice.OperatingLevel"/> attribute.
        /// </summary>
        public static int[] Values { get { return (int[]) s_vals.Clone(); } }

        /// <summary>
        /// Gets the default value for <see cref="DanteStageBoxDevice.OperatingLevel"/> attribute.
        /// </summary>
        public static int DefaultValue = 24;
    }
}
