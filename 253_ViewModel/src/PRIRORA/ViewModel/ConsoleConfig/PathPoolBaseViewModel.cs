namespace PRIRORA.ViewModel.ConsoleConfig
{
    using static ConsoleConfigurationUtils;

    /// <summary>
    /// A DSP path pool of the console configuration: its name and the path types that draw on it,
    /// taken from the stored pool it stands for. Written from its callers (PathPoolViewModel,
    /// ConsoleConfigurationViewModel, 193's LiveConsoleConfigViewModel).
    /// </summary>
    public class PathPoolBaseViewModel : UIFramework.ViewModel
    {
        public PathPoolBaseViewModel(BackingDataPathPoolViewModel backingDataPathPoolViewModel)
        {
            Name = backingDataPathPoolViewModel.Name;
            BelongingPathTypesByName = backingDataPathPoolViewModel.BelongingPathTypesByName;
        }

        public PathPoolName Name { get; private set; }

        public PathTypeName[] BelongingPathTypesByName { get; private set; }
    }
}
