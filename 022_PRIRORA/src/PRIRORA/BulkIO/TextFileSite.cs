/*
 * Immutable pair of a port range and a port of any types, with value equality by each field's
 * default comparer and matching hash and string forms. ForceAll in the FORCE command uses it to
 * carry each range and port through its query.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.BulkIO
{
    internal sealed class TextFileSite<T1, T2>
    {
        readonly T1 portRangeValue;

        readonly T2 portValue;

        public TextFileSite(T1 portRange, T2 port)
        {
            this.portRangeValue = portRange;
            this.portValue = port;
        }

        public T1 portRange
        {
            get
            {
                return this.portRangeValue;
            }
        }

        public T2 port
        {
            get
            {
                return this.portValue;
            }
        }

        public override bool Equals(object obj)
        {
            TextFileSite<T1, T2> anon = obj as TextFileSite<T1, T2>;
            return anon != null && EqualityComparer<T1>.Default.Equals(this.portRangeValue, anon.portRangeValue) && EqualityComparer<T2>.Default.Equals(this.portValue, anon.portValue);
        }

        public override int GetHashCode()
        {
            // Fields are folded into a seed by multiply-add, unchecked so that overflow wraps
            // rather than throws.
            return unchecked((-814176117 * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.portRangeValue)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.portValue));
        }

        public override string ToString()
        {
            return string.Format("{{ portRange = {0}, port = {1} }}", this.portRangeValue, this.portValue);
        }
    }
}
