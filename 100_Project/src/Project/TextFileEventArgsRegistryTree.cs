namespace Project
{
    /// <summary>
    /// Container for command state change events.
    /// </summary>
    public class TextFileEventArgsRegistryTree
    {
        public TextFileEventArgsRegistryTree()
        {
            // New instances start in the Send state.
            State = AssemblyHelperRegistryTree.Send;
        }

        /// <summary>
        /// State of command.
        /// </summary>
        public AssemblyHelperRegistryTree State { get; set; }
    }
}
