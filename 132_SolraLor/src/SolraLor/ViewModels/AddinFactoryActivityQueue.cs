using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    /// <summary>
    /// Pair of a tag and an item; two instances are equal only when both the tag and the item are
    /// equal.
    /// </summary>
    internal sealed class AddinFactoryActivityQueue<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger; the tag and i properties show the same values.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        /// <summary>
        /// Creates -> <see cref="SolraLor.ViewModels.AddinFactoryActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public AddinFactoryActivityQueue(T0 queryHeader, T1 currentKeywords)
        {
            // Both values are set once here and never reassigned, so equality and the hash code
            // stay stable.
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }
        /// <summary>
        /// The tag is the first value, and it comes first in the hash code and in the text form.
        /// </summary>
        public T0 tag
        {
            get => this.queryHeader;
        }
        /// <summary>
        /// The second value; its position after the tag matters for equality and hashing.
        /// </summary>
        public T1 i
        {
            get => this.currentKeywords;
        }
        /// <summary>
        /// Compares -> <see cref="SolraLor.ViewModels.AddinFactoryActivityQueue{T0, T1}"/> instance.
        /// </summary>
        /// <param name="value">
        /// Object to be compare -> <see cref="SolraLor.ViewModels.AddinFactoryActivityQueue{T0, T1}"/> instance.
        /// </param>
        /// <returns>
        /// Whether -> <see cref="SolraLor.ViewModels.AddinFactoryActivityQueue{T0, T1}"/> instance
        /// is equal to <paramref name="value"/> as an object.
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // An object of any other type, including another pair type holding the same values,
            // never compares equal.
            return
                value is AddinFactoryActivityQueue<T0, T1> item &&
                EqualityComparer<T0>.Default.Equals(this.queryHeader, item.queryHeader) &&
                EqualityComparer<T1>.Default.Equals(this.currentKeywords, item.currentKeywords);
        }
        /// <summary>
        /// Allocates hash-code value to -> <see cref="SolraLor.ViewModels.AddinFactoryActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() =>
            unchecked((1202560841 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.queryHeader))
              * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.currentKeywords));
        /// <summary>
        /// Provides string data allocateable by the -> <see cref="SolraLor.ViewModels.AddinFactoryActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() =>
            $"{{ tag = {this.queryHeader?.ToString()}, i = {this.currentKeywords?.ToString()} }}";
    }
}
