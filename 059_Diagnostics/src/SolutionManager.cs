/*
 * Gives a FormCollection subtype value equality keyed on one string, idInstance, read through
 * DisableNode: hashing, both Equals overloads and ToString all use it. A nested helper tests
 * whether a ConnectionContext's FindDockingPane contains its stored string.
 */
namespace PRIRORA.Diagnostics
{
    using System;

    internal sealed class SolutionManager : FormCollection, IEquatable<SolutionManager>
    {
        private readonly string idInstance;

        public string DisableNode
        {
            get
            {
                return this.idInstance;
            }
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0, which agrees with Equals, where two null keys compare equal.
            if (this.DisableNode == null)
                return 0;

            return this.DisableNode.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SolutionManager);
        }

        public bool Equals(SolutionManager other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;

            // String == compares by value, so distinct instances holding equal keys are equal.
            return (other.DisableNode == this.DisableNode);
        }

        public override string ToString()
        {
            return base.ToString() + string.Format("[\"{0}\"]", this.idInstance);
        }

        private sealed class ProjectSerializer
        {
            public string childHandler;

            public bool RebuildNode(ConnectionContext childHandler)
            {
                // The parameter shares the field's name, so this. is needed to reach the stored
                // string.
                return childHandler.FindDockingPane.Contains(this.childHandler);
            }
        }
    }
}
