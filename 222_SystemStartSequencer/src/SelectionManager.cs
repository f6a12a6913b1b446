/*
 * Immutable pair of two values with value-based equality and hashing, plus a ToString that prints
 * both values in braces. Debugger attributes keep the fields out of the watch view and let the
 * debugger step over its members. The attribute class below accepts a string and discards it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SystemStartSequencer
{
    internal sealed class SelectionManager<TElement, TAttribute>
    {
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly TElement element;
        [DebuggerBrowsable( DebuggerBrowsableState.Never )]
        private readonly TAttribute  attributeValue;

        [DebuggerHidden]
        public SelectionManager(TElement  element, TAttribute attributeValue)
        {
            this.element  = element;
            this.attributeValue     = attributeValue;
        }

        public TElement xElement { [DebuggerHidden] get { return this.element; } }

        public TAttribute attribute { [DebuggerHidden] get { return this.attributeValue; } }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null or an object of another type fails the as-cast and compares unequal. The
            // static object.Equals handles null fields, so two pairs holding nulls in the same
            // places are equal.
            var other = value as SelectionManager<TElement,TAttribute>;
            return other != null
                   && Equals( this.element, other.element )
                   && Equals( this.attributeValue,    other.attributeValue );
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiplies a fixed seed by the constant and adds the element's hash, then multiplies
            // again and adds the attribute's hash. The unchecked block lets overflow wrap instead
            // of throwing. A null component hashes to 0 through the default comparer.
            return unchecked(
                (976970602 * -1521134295 + EqualityComparer<TElement>.Default.GetHashCode( this.element ))*-1521134295
                + EqualityComparer<TAttribute>.Default.GetHashCode( this.attributeValue ) );
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces print literal braces, and a null component appears as empty text.
            return string.Format( "{{ xElement = {0}, attribute = {1} }}",
                this.element==null? null : this.element.ToString(),
                this.attributeValue==null? null : this.attributeValue.ToString() );
        }
    }

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
