/*
 * Holds an immutable TDM value and Dante value, with value equality over both, so equal pairs
 * compare and hash alike.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace DualDomainRouting
{
    /// <summary>
    /// Pair of a TDM value and a Dante value.
    /// </summary>
    [SuppressMessage("ReSharper", "NotAccessedField.Local")]
    internal sealed class TdmDantePair<TTdm, TDante>
    {
        /// <summary>
        /// Hidden from the debugger, so only the tdm and dante properties are shown.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TTdm tdmValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TDante danteValue;

        public TdmDantePair(TTdm tdmValue, TDante danteValue)
        {
            this.tdmValue = tdmValue;
            this.danteValue = danteValue;
        }

        public TTdm tdm => tdmValue;

        public TDante dante => danteValue;

        public override bool Equals(object value) => value is TdmDantePair<TTdm, TDante> other && EqualityComparer<TTdm>.Default.Equals(tdmValue, other.tdmValue) && EqualityComparer<TDante>.Default.Equals(danteValue, other.danteValue);

        /// <summary>
        /// Combines the default-comparer hashes of tdm and then dante by multiply-and-add, so the
        /// combination depends on position, not just on the two values.
        /// </summary>
        public override int GetHashCode() => (unchecked(-321324683 * -1521134295) + EqualityComparer<TTdm>.Default.GetHashCode(tdmValue)) * -1521134295 + EqualityComparer<TDante>.Default.GetHashCode(danteValue);

        /// <summary>
        /// Doubled braces are literal, so tdm 1 and dante 2 give "{ tdm = 1, dante = 2 }". A null
        /// provider formats with the current culture.
        /// </summary>
        public override string ToString() => string.Format(null, "{{ tdm = {0}, dante = {1} }}", tdmValue, danteValue);
    }
}
