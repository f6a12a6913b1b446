/*
 * Abstract TextFileDesigner whose UnregisterTextFile group list always throws
 * NotSupportedException, so reading it fails at run time.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
    // ReSharper disable once InconsistentNaming
    #region DBUnion

    abstract class ToolboxStack : TextFileDesigner
    {
        protected ToolboxStack() { }

        public IEnumerable<GroupProvider> UnregisterTextFile { get { throw new NotSupportedException(); } }
    }

    #endregion
}
