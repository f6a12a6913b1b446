/*
 * Abstract disposable base for assignment tree nodes; by default a node yields no children.
 */
using PRIRORA.UtilsLib.Composition;
using System.Collections.Generic;

namespace UIFramework.Assignment
{
    internal abstract class AssignmentNode : EphemeralObject
    {
        protected AssignmentNode()
        { }

        public virtual IEnumerable<AssignmentNode> Children
        {
            get { yield break; }
        }
    }
}
