namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Category and check names for SuppressMessage attributes.
    /// </summary>
    public static class Suppressions
    {
        public const string Maintainability = "Microsoft.Maintainability";
        public const string ExcessiveInheritance = "CA1501:AvoidExcessiveInheritance";
    }
}
