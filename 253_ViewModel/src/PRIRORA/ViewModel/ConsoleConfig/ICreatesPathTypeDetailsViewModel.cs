namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// Makes the path type a stored console configuration holds for a path type name, where a
    /// caller gives its own (ConsoleConfigBackingData makes PathTypeDetailsViewModel itself
    /// otherwise). Written from its callers (ConsoleConfigBackingData, ConsoleConfigurationViewModel).
    /// </summary>
    public interface ICreatesPathTypeDetailsViewModel
    {
        PathTypeDetailsViewModel CreatePathTypeDetailsViewModel(PathTypeName pathTypeName);
    }
}
