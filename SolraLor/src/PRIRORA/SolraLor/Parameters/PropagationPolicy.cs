namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// What a parameter does with a value reported from its device that differs from the value
    /// it was given: Default keeps the given value, AlwaysAccept takes the reported one, Enforce
    /// is the policy of a parameter that cannot be set.
    /// </summary>
    public enum PropagationPolicy
    {
        Default = 0,
        AlwaysAccept,
        Enforce,
    }
}
