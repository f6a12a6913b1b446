/*
 * Abstract message base that requires a ConnectPartitionAndPublishLine value; its explicit
 * CopyEditorAndPublishLine implementation always throws NotSupportedException, so calls through
 * that interface fail.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Base class for all messages.
    /// </summary>
    internal abstract class ClientResolverMethodTree : FunctionHelperMethodTree
    {
		public abstract uint ConnectPartitionAndPublishLine { get; }

        protected ClientResolverMethodTree()
        {
        }

        IEnumerable<uint> FunctionHelperMethodTree.CopyEditorAndPublishLine(IEnumerable<uint> words)
        {
            throw new NotSupportedException();
        }
    }
}
