namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Checks whether the given method profile matches some condition.
    /// </summary>
    /// <param name="profile">The method profile to test.</param>
    /// <returns>Whether the given method matches some condition.</returns>
    internal delegate bool MethodProfilePredicate(
        OptionsSetGroupAttribute profile);
}
