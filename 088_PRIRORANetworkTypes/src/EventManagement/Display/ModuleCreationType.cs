namespace PRIRORA.NetworkTypes.EventManagement.Display
{
    /// <summary>
    /// Unknown is zero, so a value that was never set takes the worst-case defaults described
    /// below.
    /// </summary>
    public enum ModuleCreationType
    {
        Unknown,   // for discovery pattern unknowns, "worst case" defaults
        User,      // created by user, always full notification
        Memento,   // created by historical user action (i.e. memento), never sends notification
        Duplication // created by dynamic duplication of element(s), never sends notification (or at least not initially)
    }
}
