namespace PRIRORA.ViewModel
{
    /// <summary>
    /// The extended label sets whose size is fixed by what they label: the value is the number of
    /// labels an <see cref="ExtendedLabelGroupViewModel"/> of that set holds.
    /// </summary>
    public enum ExtendedLabelIndex
    {
        /// <summary>
        /// One label per FX rack: 109's FX group builder places the FX labels of racks 1 to 12.
        /// </summary>
        Effect = 12
    }
}
