namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// Whether routes made under a permission give way to others (Default) or take precedence
    /// (Override).
    /// </summary>
    public enum Priority
    {
        Default,
        Override,
    }
}
