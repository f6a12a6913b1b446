/*
 * Immutable pair of an inputs value and an outputs value with value semantics: two instances are
 * equal when both fields match under the default equality comparers, and the hash and the text
 * form come from the same two fields.
 */
using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    sealed class DialogSerializerGroupAttribute<T0, T1>
    {
        private readonly T0 inputsValue;
        private readonly T1 outputsValue;

        public DialogSerializerGroupAttribute(T0 inputs, T1 outputs)
        {
            this.inputsValue = inputs;
            this.outputsValue = outputs;
        }

        public T0 inputs { get { return this.inputsValue; } }
        public T1 outputs { get { return this.outputsValue; } }

        public override bool Equals(object value)
        {
            // The as cast yields null for any other type, including a pair with other type
            // arguments, so such values are unequal; two null fields count as equal.
            var other = value as DialogSerializerGroupAttribute<T0, T1>;
            return other != null && EqualityComparer<T0>.Default.Equals(this.inputsValue, other.inputsValue) && EqualityComparer<T1>.Default.Equals(this.outputsValue, other.outputsValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (1876255155 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.inputsValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.outputsValue);
            }
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, and a null field prints as empty text.
            return string.Format("{{ inputs = {0}, outputs = {1} }}", this.inputsValue?.ToString(), this.outputsValue?.ToString());
        }
    }
}
