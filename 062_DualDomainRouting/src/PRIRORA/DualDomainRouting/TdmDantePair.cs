/*
 * Pairs a TDM value with a Dante value in readonly fields and gives the pair value equality, so it
 * can serve as a dictionary or set key. Equality and hashing both use the default comparers for T0
 * and T1. Two pairs are therefore equal exactly when both members compare equal. ToString renders
 * "{ tdm = X, dante = Y }", and the debugger shows that text without quotes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.SolraLor;

namespace PRIRORA.DualDomainRouting
{
	/// <summary>
	/// Wraps a TDM <see cref="IORoutable" /> and a Dante <see cref="IORoutable" />.
	/// </summary>
	/// <typeparam name="T0">The type of TDM <see cref="IORoutable" />.</typeparam>
	/// <typeparam name="T1">The type of Dante <see cref="IORoutable" />.</typeparam>
	[DebuggerDisplay ("{ToString(),nq}")]
	internal sealed class TdmDantePair<T0, T1>
	{
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private readonly T0 _tdm;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private readonly T1 _dante;

		#region Constructors

		[DebuggerHidden]
		public TdmDantePair (T0 tdm, T1 dante)
		{
			_tdm = tdm;
			_dante = dante;
		}

		#endregion

		#region Properties

		public T0 tdm => _tdm;

		public T1 dante => _dante;

		#endregion

		#region Object

		[DebuggerHidden]
		public override string ToString()
		{
			var builder = new StringBuilder();
			builder.Append ("{ tdm = ");
			builder.Append (_tdm);
			builder.Append (", dante = ");
			builder.Append (_dante);
			builder.Append (" }");
			return builder.ToString();
		}

		[DebuggerHidden]
		public override bool Equals (object obj)
		{
			// The check requires the same closed generic type, so null or any other type returns
			// false. The default comparers handle null members.
			return obj is TdmDantePair<T0, T1> type &&
				   EqualityComparer<T0>.Default.Equals (_tdm, type._tdm) &&
				   EqualityComparer<T1>.Default.Equals (_dante, type._dante);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			// This is a multiply-and-add combine in which order matters, so swapping the tdm and
			// dante values generally changes the hash. Overflow wraps silently under C#'s default
			// unchecked arithmetic.
			int hashCode = -213506132;
			hashCode = -1521134295 * hashCode + EqualityComparer<T0>.Default.GetHashCode (_tdm);
			hashCode = -1521134295 * hashCode + EqualityComparer<T1>.Default.GetHashCode (_dante);
			return hashCode;
		}

		#endregion
	}
}
