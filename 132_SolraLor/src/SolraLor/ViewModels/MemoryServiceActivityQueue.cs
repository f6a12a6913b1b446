using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    /// <summary>
    /// Immutable pair that compares by both values, so two instances built from equal values act as
    /// one key in a dictionary or set.
    /// </summary>
    internal sealed class MemoryServiceActivityQueue<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger so the view shows the index and domain properties instead of
        /// the fields behind them.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 queryHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 currentKeywords;

        /// <summary>
        /// Creates -> <see cref="SolraLor.ViewModels.MemoryServiceActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public MemoryServiceActivityQueue(T0 queryHeader, T1 currentKeywords)
        {
            // Fields are readonly and set only here, so the hash code of an instance never changes
            // after construction.
            this.queryHeader = queryHeader;
            this.currentKeywords = currentKeywords;
        }
        /// <summary>
        /// The pair exposes its values only through these read-only properties; there are no
        /// setters.
        /// </summary>
        public T0 index
        {
            get => this.queryHeader;
        }
        public T1 domain
        {
            get => this.currentKeywords;
        }
        /// <summary>
        /// Compares -> <see cref="SolraLor.ViewModels.MemoryServiceActivityQueue{T0, T1}"/> instance.
        /// </summary>
        /// <param name="value">
        /// Object to be compare -> <see cref="SolraLor.ViewModels.MemoryServiceActivityQueue{T0, T1}"/> instance.
        /// </param>
        /// <returns>
        /// Whether -> <see cref="SolraLor.ViewModels.MemoryServiceActivityQueue{T0, T1}"/> instance
        /// is equal to <paramref name="value"/> as an object.
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Only the exact same generic type matches; a pair with the same values but other type
            // arguments, or null, compares unequal.
            return
                value is MemoryServiceActivityQueue<T0, T1> item &&
                EqualityComparer<T0>.Default.Equals(this.queryHeader, item.queryHeader) &&
                EqualityComparer<T1>.Default.Equals(this.currentKeywords, item.currentKeywords);
        }
        /// <summary>
        /// Allocates hash-code value to -> <see cref="SolraLor.ViewModels.MemoryServiceActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => 
            unchecked((851734302 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.queryHeader))
              * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.currentKeywords));
        /// <summary>
        /// Provides string data allocateable by the -> <see cref="SolraLor.ViewModels.MemoryServiceActivityQueue{T0, T1}"/> instance.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => 
            $"{{ index = {this.queryHeader?.ToString()}, domain = {this.currentKeywords?.ToString()} }}";
        
    }
}
