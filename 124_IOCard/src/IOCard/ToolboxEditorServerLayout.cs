namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    public enum ToolboxEditorServerLayout
    {
        /// <summary>
        /// Explicit values; code may depend on them as numbers.
        /// </summary>
        Left = 0,
        Right = 1,
    }
// ReSharper restore InconsistentNaming
}
