namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// How much of a domain a permission lets its client control. Control is exclusive: no other
    /// client may route the domain while one holds it.
    /// </summary>
    public enum ControlLevel
    {
        None,
        Monitor,
        Limited,
        Control,
    }
}
