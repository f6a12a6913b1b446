using System;

namespace RehearseMode
{
    /// <summary>
    /// Carries the pair before and after a path change. Either side may be null.
    /// </summary>
    internal sealed class WindowConverterDatabaseEditor : EventArgs
    {
        private RegistryHelperDatabaseEditor oldPathIO;
        private RegistryHelperDatabaseEditor newPathIO;
        public WindowConverterDatabaseEditor() { }
        public RegistryHelperDatabaseEditor OldPathIO { get { return oldPathIO; } set { oldPathIO = value; } }
        public RegistryHelperDatabaseEditor NewPathIO { get { return newPathIO; } set { newPathIO = value; } }
    }
}
