namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// The kind of action a cue's output action slot holds: None for an empty slot, Unknown for
    /// settings of a kind the panel does not know.
    /// </summary>
    public enum OutputActionType
    {
        Unknown,
        None,
        Midi,
        Gpo,
        Event
    }
}
