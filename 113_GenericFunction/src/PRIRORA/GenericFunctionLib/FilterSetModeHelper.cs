namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Which halves of a filter a set mode sets: Both sets the store and the recall half.
    /// </summary>
    public static class FilterSetModeHelper
    {
        public static bool IsStore(this FilterSetMode mode)
        {
            return mode == FilterSetMode.Store || mode == FilterSetMode.Both;
        }

        public static bool IsRecall(this FilterSetMode mode)
        {
            return mode == FilterSetMode.Recall || mode == FilterSetMode.Both;
        }
    }
}
