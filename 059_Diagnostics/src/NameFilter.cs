/*
 * Gives each instance value equality by its name fragment alone, with a hash code drawn from the
 * same fragment so that equal instances hash alike.
 */
using System;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Identified by a name fragment; equality and hashing use that fragment.
    /// </summary>
    internal sealed class NameFilter : DeviceHelperDatabaseEditor, IEquatable<NameFilter>
    {
        private readonly string nameFragment;

        public string NameFragment
        {
            get
            {
                return nameFragment;
            }
        }

        public override int GetHashCode()
        {
            // A null fragment hashes to 0, which agrees with Equals, where two null fragments
            // compare equal.
            if (NameFragment == null)
            {
                return 0;
            }
            return NameFragment.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a NameFilter becomes null through the cast and so compares
            // unequal.
            return Equals(obj as NameFilter);
        }

        public bool Equals(NameFilter other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            return other.NameFragment == NameFragment;
        }

        public override string ToString()
        {
            // For the fragment abc, this appends ["abc"] after the base text.
            return base.ToString() + string.Format("[\"{0}\"]", nameFragment);
        }
    }
}
