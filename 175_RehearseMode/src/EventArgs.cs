using PRIRORA.SolraLor;
using System;

namespace RehearseMode
{
    /// <summary>
    /// Stores the paths that should be substituted in Recorder IOs
    /// </summary>
    sealed class DomainContextBuilderType : EventArgs
    {
        /// <summary>
        /// Both paths may be null; ApplyPath and RevertPath skip a null path.
        /// </summary>
        private SymbolFactoryBuilderType oldPath;
        private SymbolFactoryBuilderType newPath;
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainContextBuilderType"/> class.
        /// </summary>
        public DomainContextBuilderType()
        {
        }

        /// <summary>
        /// Gets or sets the original path in the Recorder IO
        /// </summary>
        public SymbolFactoryBuilderType OldPathIO { get { return oldPath; } set { oldPath = value; } }

        /// <summary>
        /// Gets or sets the new path that should replace the original path in an Recorder IO
        /// </summary>
        public SymbolFactoryBuilderType NewPathIO { get { return newPath; } set { newPath = value; } }
    }
    /// <summary>
    /// Stores the files that are to replace files in the fields initialised by a mock renderer
    /// </summary>
    sealed class PathHelperBuilderType : EventArgs
    {
        private readonly Address[] files;

        /// <summary>
        /// Initializes a new instance of the <see cref="PathHelperBuilderType"/> class.
        /// </summary>
        /// <param name="myFiles">Emulated file located in the subnet in the emulated environment</param>
        public PathHelperBuilderType(Address[] myFiles)
        {
            // The caller's array is kept by reference, not copied.
            this.files = myFiles;
        }
        /// <summary>
        /// Gets an array of regulars that are to replace the files in the field initialised by a mock renderer
        /// </summary>
        public Address[] ClearCommand
        {
            // Callers get a shallow copy, so reordering it does not affect the stored array.
            get { return (Address[])files.Clone(); }
        }
    }
}
