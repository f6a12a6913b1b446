/*
 * Gives a named listener value equality: two instances are equal when their stored strings are
 * equal, and the hash code is taken from that same string, so equal instances always hash alike.
 */
using System;

namespace PRIRORA.Diagnostics
{
    sealed partial class AddinManager : PageLayout, IEquatable<AddinManager>
    {
        private readonly string userDataMap;

        public string JoinMemory
        {
            get { return userDataMap; }
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A null string hashes to 0.
            return JoinMemory == null ? 0 : JoinMemory.GetHashCode();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as AddinManager);
        }

        /// <inheritdoc />
        public bool Equals(AddinManager other)
        {
            if(other == null)
                return false;

            return other == this || other.JoinMemory == JoinMemory;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Appends the quoted string to PageLayout's text, e.g. Operations monitor [hitcount:
            // 3]["Foo"].
            return base.ToString() +
                      $"[\"{userDataMap}\"]";
        }
    }
}
