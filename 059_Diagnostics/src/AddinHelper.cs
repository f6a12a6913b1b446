using System;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    internal sealed class AddinHelper : StreamInvoker, IEquatable<AddinHelper>
    {
        private readonly string currentFilter;
        public string CloneOptions => this.currentFilter;

        public override int GetHashCode()
        {
            // A null filter hashes to 0, which keeps hashing consistent with Equals treating null
            // filters as equal.
            if (this.CloneOptions is null)
            {
                return 0;
            }

            return this.CloneOptions.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return this.Equals(obj as AddinHelper);
        }
        public bool Equals(AddinHelper other)
        {
            if (other is null)
            {
                return false;
            }
            if (other == this)
            {
                return true;
            }
            // String equality compares by value, so two helpers whose filters are both null are
            // equal.
            return other.CloneOptions == this.CloneOptions;
        }
        public override string ToString()
        {
            return base.ToString() + $"[\"{this.currentFilter}\"]";
        }
        private sealed class Disk
        {
            public string currentFilter;

            /// <summary>
            /// The parameter shadows the field, so this.currentFilter is the Disk's own filter.
            /// </summary>
            internal bool CloneDevice(BuilderSettings currentFilter) => currentFilter.UnregisterNode.Contains(this.currentFilter);
        }
    }
}
