namespace PRIRORA.IOCard
{
    /// <summary>
    /// Definition and value for PPLUGIN EX plugin initialization STANDALONE:PROPLUGEX_STANDALONE / SYSDEF:PROPLUGEX_SYSTEMDEFINITION options
    /// </summary>
    public enum ActivityProvider 
    {
        /// <summary>
        /// Values are fixed, so do not reorder these members.
        /// </summary>
        queryID = 0,
        activeFont
    };
}
