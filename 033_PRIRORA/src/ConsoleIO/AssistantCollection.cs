/*
 * Immutable generic pair compared by value. Two instances are equal when both components compare
 * equal under EqualityComparer<T>.Default, and the hash and text form come from the same two
 * components, so the pair can serve as a dictionary key or LINQ element.
 */
#pragma warning disable RECS0041
using System;
using System.Collections.Generic;

namespace ConsoleIO
{
    sealed class AssistantCollection<LocationNote, Note>
    {
        readonly LocationNote destString;
        readonly Note parameterControlProvider;

        public AssistantCollection(LocationNote destString, Note parameterControlProvider)
        {
            this.destString = destString;
            this.parameterControlProvider = parameterControlProvider;
        } 
        public LocationNote DestString { get { return this.destString; } }
        public Note ParameterControlProvider { get { return this.parameterControlProvider; } }

        public override bool Equals(object value)
        {
            // The as cast yields null for a null argument or any other type, including a pair with
            // different type arguments, so Equals returns false in those cases.
            var other = value as AssistantCollection<LocationNote, Note>;
            return other != null
                && EqualityComparer<LocationNote>.Default.Equals(this.destString, other.destString)
                && EqualityComparer<Note>.Default.Equals(this.parameterControlProvider, other.parameterControlProvider);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-add wrap on overflow instead of throwing, and a null
            // component contributes 0 through the default comparer.
            unchecked
            {
                int hash = -746894062;
                hash = hash * -1521134295 + EqualityComparer<LocationNote>.Default.GetHashCode(this.destString);
                hash = hash * -1521134295 + EqualityComparer<Note>.Default.GetHashCode(this.parameterControlProvider);
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Format((IFormatProvider)null, "{{ DestString = {0}, ParameterControlProvider = {1} }}",
                this.destString?.ToString(), this.parameterControlProvider?.ToString());
        }
    }
}
#pragma warning restore RECS0041
