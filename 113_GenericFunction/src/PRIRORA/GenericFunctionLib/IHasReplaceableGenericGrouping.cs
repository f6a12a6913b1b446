namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Used to mark a function which can replace its GenericGrouping
    /// </summary>
    public interface IHasReplaceableGenericGrouping
    {
        /// <summary>
        /// Builds a new grouping; FormatLocked blocks further replacements.
        /// </summary>
        GenericGrouping BuildGenericGrouping(GenericGroupingPurpose groupingPurpose = GenericGroupingPurpose.Normal);
    }
}
