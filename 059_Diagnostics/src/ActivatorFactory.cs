/*
 * Gives the factory value equality keyed on its headline string, so two instances with the same
 * ViewOptions text compare equal and hash alike.
 */
namespace PRIRORA.Diagnostics
{
    using System;

    internal sealed partial class ActivatorFactory : MethodLoader, IEquatable<ActivatorFactory>
    {
        private readonly string headline;

        public string ViewOptions
        {
            get
            {
                return headline;
            }
        }

        public override int GetHashCode()
        {
            // A null headline hashes to 0, which matches Equals: string == treats two nulls as
            // equal.
            if (ViewOptions == null)
            {
                return 0;
            }
            return ViewOptions.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ActivatorFactory);
        }

        public bool Equals(ActivatorFactory other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(other, this))
            {
                return true;
            }

            // String == compares ordinally, so case differences make factories unequal.
            return other.ViewOptions == ViewOptions;
        }

        public override string ToString()
        {
            // A headline of abc appends ["abc"] to the base text.
            return base.ToString() + string.Format("[\"{0}\"]", headline);
        }
    }
}
