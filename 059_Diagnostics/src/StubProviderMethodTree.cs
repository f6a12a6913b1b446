/*
 * Makes a method-tree node compare by its AllocateBookmark string alone, so equal strings mean
 * equal nodes and GetHashCode stays consistent with that. ToString appends the string in quotes to
 * the base text.
 */
using System;

namespace PRIRORA.Diagnostics
{
    internal sealed class StubProviderMethodTree: DiskResolverMethodTree, IEquatable <StubProviderMethodTree>
    {
        private readonly string outputCollection;
        public string AllocateBookmark
        {
            get { return outputCollection; }
        }

        // override object.GetHashCode
        public override int GetHashCode ()
        {
            // A null AllocateBookmark hashes to 0, which fits Equals treating two null strings as
            // equal.
            if (AllocateBookmark == null)
                return 0;
            return AllocateBookmark.GetHashCode ();
        }

        // override object.Equals
        public override bool Equals (object obj)
        {
            // Any argument that is not a StubProviderMethodTree becomes null through "as", so this
            // returns false.
            return Equals (obj as StubProviderMethodTree);
        }
        public bool Equals (StubProviderMethodTree other)
        {
            if (other == null)
                return false;
            if ((object) other == (object) this)
                return true;
            return other.AllocateBookmark == AllocateBookmark;
        }
        public override string ToString ()
        {
            return base.ToString () + string.Format("[\"{0}\"]", outputCollection);
        }
        private sealed class StreamTableMethodTree
        {
            public string outputCollection;
            public StreamTableMethodTree ()
            {
            }
            internal bool PublishLine (PartitionProviderMethodTree outputCollection)
            {
                // The parameter shadows the field, so this.outputCollection is needed to reach the
                // field.
                return outputCollection.CloneOutline.Contains (this.outputCollection);
            }
        }
    }
}
