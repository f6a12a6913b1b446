namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// How the fade timers editor edits cells (written from its uses: 253's FadeTimersEditor and
    /// 109's fade timers view): one cell at a time, several selected cells at once, or not at all
    /// (the view then hides its edit column).
    /// </summary>
    public enum CellEditMode
    {
        Single,
        Multiple,
        NonOperational
    }
}
