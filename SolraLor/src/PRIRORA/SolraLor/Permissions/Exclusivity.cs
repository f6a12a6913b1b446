namespace PRIRORA.SolraLor.Permissions
{
    /// <summary>
    /// Who, if anyone, holds a domain exclusively, as seen by one client.
    /// </summary>
    public enum Exclusivity
    {
        None,
        Self,
        SomeoneElse,
    }
}
