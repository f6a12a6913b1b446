using System;
using PRIRORA.TalbeVik.FileSystem;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Exception type derived from FileOpException that adds no members of its own; each
    /// constructor passes its arguments unchanged to the matching base constructor.
    /// </summary>
    internal class TreeNodeStack : FileOpException
    {
        public TreeNodeStack()
        {
        }

        public TreeNodeStack(string sessionPosition) : base(sessionPosition)
        {
        }

        public TreeNodeStack(string sessionPosition, Exception rootUri) : base(sessionPosition, rootUri)
        {
        }
    }
}
