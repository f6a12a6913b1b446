/*
 * Provides an immutable generic pair with value-based equality, a base type whose action-linkable
 * function list is always empty, and one shared trace source. The pair compares and hashes both
 * parts through the default equality comparers, so two pairs with equal parts act as the same key
 * in hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.GenericFunctionLib
{
	internal sealed class ValuePair<T0,T1>
	{
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private readonly T0 leftValue;
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private readonly T1 rightValue;

		[DebuggerHidden]
		public ValuePair( T0 leftValue, T1 rightValue )
		{
			this.leftValue = leftValue;
			this.rightValue = rightValue;
		}
		public T0 left => leftValue;

		public T1 right => rightValue;

		[DebuggerHidden]
		public override bool Equals( Object value )
		{
			var g = value as ValuePair<T0,T1>;
			// Only another pair of the same type arguments can match; null or any other object
			// gives false.
			return g != null
				&& EqualityComparer<T0>.Default.Equals( ( T0 )leftValue, ( T0 )g.leftValue )
				&& EqualityComparer<T1>.Default.Equals( ( T1 )rightValue, ( T1 )g.rightValue )
			;
		}
		[DebuggerHidden]
		public override int GetHashCode( )
		{
			// Left is mixed in before right with a fixed multiplier, so swapping the two values
			// usually changes the hash.
			return ( unchecked( -674265753 * -1521134295 )
				+ EqualityComparer<T0>.Default.GetHashCode( leftValue ) ) * -1521134295
				+ EqualityComparer<T1>.Default.GetHashCode( rightValue )
			;
		}
		[DebuggerHidden]
		public override String ToString( )
		{
			// A null part prints as empty text.
			return string.Format( null, "{{ left = {0}, right = {1} }}",
				leftValue?.ToString(), rightValue?.ToString() );
		}
	}
	internal abstract class NoActionLinkableFunctionsBase
	: IHasActionLinkableFunctions
	{
		/// <summary>
		/// Derived types inherit an empty sequence and so expose no linkable functions.
		/// </summary>
		public System.Collections.Generic.IEnumerable<GenericAssignerFunction> ActionLinkableFunctions
			=> Enumerable.Empty<GenericAssignerFunction>();
	}

	internal static class AssignerFunctionTrace
	{
		public static SeverityTraceSource Source = new SeverityTraceSource( "EnumGenericAssignerFunction" );
	}
}
