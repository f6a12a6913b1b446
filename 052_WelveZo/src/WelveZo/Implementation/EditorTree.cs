/*
 * Base for process sites that supply only a word count; calls to the interface's
 * LoadNetworkAndJoinDirectory throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal abstract class EditorTree : ProcessSite
    {
        public abstract uint ViewOptionsAndJoinDirectory { get; }

        IEnumerable<uint> ProcessSite.LoadNetworkAndJoinDirectory(IEnumerable<uint> words)
        {
            throw new NotSupportedException();
        }
    }
}
