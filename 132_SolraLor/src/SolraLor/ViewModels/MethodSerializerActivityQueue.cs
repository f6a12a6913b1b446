using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    /// <summary>
    /// Same pattern as the other pair types, holding inputs and outputs; equality and hashing use
    /// both values in order.
    /// </summary>
    internal sealed class MethodSerializerActivityQueue<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger so only the inputs and outputs properties show when inspecting
        /// an instance.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        /// <summary>
        /// Creates -> <see cref="SolraLor.ViewModels.MethodSerializerActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public MethodSerializerActivityQueue(T0 queryHeader, T1 currentKeywords)
        {
            // Keep these fields readonly: changing a value after the pair is used as a key would
            // make it unfindable in hashed collections.
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }
        /// <summary>
        /// Swapping the two values gives a different pair, because equality checks each position
        /// separately.
        /// </summary>
        public T0 inputs
        {
            get => this.queryHeader;
        }
        public T1 outputs
        {
            get => this.currentKeywords;
        }
        /// <summary>
        /// Compares -> <see cref="SolraLor.ViewModels.MethodSerializerActivityQueue{T0, T1}"/> instance.
        /// </summary>
        /// <param name="value">
        /// Object to be compare -> <see cref="SolraLor.ViewModels.MethodSerializerActivityQueue{T0, T1}"/> instance.
        /// </param>
        /// <returns>
        /// Whether -> <see cref="SolraLor.ViewModels.MethodSerializerActivityQueue{T0, T1}"/> instance
        /// is equal to <paramref name="value"/> as an object.
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The default comparers treat two null values as equal, so a pair of nulls matches
            // another pair of nulls.
            return
                value is MethodSerializerActivityQueue<T0, T1> item &&
                EqualityComparer<T0>.Default.Equals(this.queryHeader, item.queryHeader) &&
                EqualityComparer<T1>.Default.Equals(this.currentKeywords, item.currentKeywords);
        }
        /// <summary>
        /// Allocates hash-code value to -> <see cref="SolraLor.ViewModels.MethodSerializerActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() =>
            unchecked((1876255155 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.queryHeader))
              * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.currentKeywords));
        /// <summary>
        /// Provides string data allocateable by the -> <see cref="SolraLor.ViewModels.MethodSerializerActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() =>
            $"{{ inputs = {this.queryHeader?.ToString()}, outputs = {this.currentKeywords?.ToString()} }}";
    }
}
