/*
 * Gives derived classes a FunctionTypeStubLoader implementation in which both members throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    internal abstract class ContextTokenStubLoader : FunctionTypeStubLoader
    {
        protected ContextTokenStubLoader()
        {
        }

        /// <summary>
        /// Explicit, so callable only through a FunctionTypeStubLoader reference.
        /// </summary>
        IEnumerable<ulong> FunctionTypeStubLoader.LoadControl
        {
            get { throw new NotSupportedException(); }
        }

        string FunctionTypeStubLoader.QuoteOptions(ulong fileID)
        {
            throw new NotSupportedException();
        }
    }
}
