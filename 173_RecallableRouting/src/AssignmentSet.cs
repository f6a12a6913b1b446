/*
 * Holds an ordered list of assigner names, which readers depend on by position rather than by any
 * key.
 */
using System.Collections.Generic;

namespace RecallableRouting
{
    class AssignmentSet
    {
        public List<string> Identifiers { get; private set; }

        public AssignmentSet()
        {
            Identifiers = new List<string>();
        }
    }
}
