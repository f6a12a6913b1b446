/*
 * An immutable pair set at construction that compares by value: instances are equal when both
 * fields match under the default comparers, and the hash and text form use both fields. The
 * debugger attributes hide the fields and step over the members.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.Assigner
{
    internal sealed class TextFileResolverGroupAttribute<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 controlValue;

        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 functionValue;

        
        [System.Diagnostics.DebuggerHidden]
        public TextFileResolverGroupAttribute(T0 control, T1 function)
        {
            this.controlValue=control;
            this.functionValue=function;
        }

        
        public T0 control
        {
            get
            {
                return this.controlValue;
            }
        }

        
        public T1 function
        {
            get
            {
                return this.functionValue;
            }
        }

        
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for null or any other type, including other type arguments,
            // so those compare unequal.
            TextFileResolverGroupAttribute<T0, T1> other = value as TextFileResolverGroupAttribute<T0, T1>;
            return other!=null&&EqualityComparer<T0>.Default.Equals(this.controlValue, other.controlValue)&&EqualityComparer<T1>.Default.Equals(this.functionValue, other.functionValue);
        }

        
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // The first field's hash is multiplied again before the second is added, so swapping
            // the two values usually changes the result; a null field adds zero.
            return (unchecked(1899156865*-1521134295+EqualityComparer<T0>.Default.GetHashCode(this.controlValue))*-1521134295)+EqualityComparer<T1>.Default.GetHashCode(this.functionValue);
        }

        
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literally: control 3 and function "x" give "{ control = 3,
            // function = x }".
            return string.Format(null, "{{ control = {0}, function = {1} }}", this.controlValue, this.functionValue);
        }
    }
}
