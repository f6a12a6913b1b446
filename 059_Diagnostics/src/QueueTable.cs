/*
 * Gives QueueTable value equality keyed only on its CloseStub string, with hashing matching
 * equality, and a ToString that appends that string to the base text. A nested StreamSettings
 * tests a ViewManager's FreeMenu for its own string.
 */
using System;

namespace PRIRORA.Diagnostics
{
    internal sealed class QueueTable : AspectInfo, IEquatable<QueueTable>
    {
        private readonly string categoryHeader;

        public string CloseStub
        {
            get { return categoryHeader; }
        }

        public override int GetHashCode()
        {
            // A null string hashes to 0, so two instances with null strings, which Equals treats
            // as equal, also hash alike.
            if (CloseStub == null)
            {
                return 0;
            }

            return CloseStub.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as QueueTable);
        }

        public bool Equals(QueueTable other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // String == compares characters ordinally, not references.
            return other.CloseStub == CloseStub;
        }

        public override string ToString()
        {
            return base.ToString() + string.Format("[\"{0}\"]", categoryHeader);
        }
        private sealed class StreamSettings
        {
            public string categoryHeader;
            public StreamSettings()
            {
            }

            internal bool ClonePane(ViewManager categoryHeader)
            {
                // The parameter shadows the field, so this. picks the field.
                return categoryHeader.FreeMenu.Contains(this.categoryHeader);
            }
        }
    }
}
