namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    ///     How an edit command changes the edit selection of the fade timer cells it names: Set
    ///     selects them, Clear deselects them and Toggle flips each one.
    /// </summary>
    public enum EditType
    {
        Clear,
        Set,
        Toggle
    }
}
