/*
 * Implements both VectorAttribute members explicitly, each throwing NotSupportedException, as a
 * base for file name scopes.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Abstract base class for a file name scope.
    /// </summary>
    internal abstract class StubScope : VectorAttribute
    {
        #region Constructors
        /// <summary>
        /// Protected, so only derived classes construct instances.
        /// </summary>
        protected StubScope()
        {
        }
        #endregion

        IEnumerable<ulong> VectorAttribute.UnregisterMemory
        {
            get { throw new NotSupportedException(); }
        }
        string VectorAttribute.RemoveToolbox(ulong sequenceNumber)
        {
            throw new NotSupportedException();
        }
    }
}
