/*
 * Holds a shared trace source, an abstract base exposing no linkable functions, and an immutable
 * pair of two generic values with value-based equality, hashing and text. The types don't call
 * each other.
 */
namespace PRIRORA.GenericFunctionLib
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.Severity;
	using static System.Diagnostics.DebuggerBrowsableState;

	internal static class EditorTreeOutlineAttribute
	{
		public static SeverityTraceSource lockCache = new SeverityTraceSource("EnumGenericAssignerFunction");
	}

	internal abstract class MenuListOutlineAttribute : IHasActionLinkableFunctions
	{
		/// <summary>
		/// Never null, so callers can enumerate it without a check.
		/// </summary>
		public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions { get { return Enumerable.Empty<GenericAssignerFunction>(); } }
	}

	internal sealed class SymbolStreamOutlineAttribute<TLeft, TRight>
	{
		[System.Diagnostics.DebuggerBrowsable(Never)] private readonly TLeft leftValue;
		[System.Diagnostics.DebuggerBrowsable(Never)] private readonly TRight rightValue;

		[System.Diagnostics.DebuggerHidden]
		public SymbolStreamOutlineAttribute(TLeft left, TRight right)
		{
			this.leftValue = left;
			this.rightValue = right;
		}

		public TLeft left { get { return this.leftValue; } }
		public TRight right { get { return this.rightValue; } }

		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			var o = value as SymbolStreamOutlineAttribute<TLeft, TRight>;
			// Both parts must match under their type's default comparer; null or another type
			// gives false.
			return o != null && System.Collections.Generic.EqualityComparer<TLeft>.Default.Equals(this.leftValue, o.leftValue) && System.Collections.Generic.EqualityComparer<TRight>.Default.Equals(this.rightValue, o.rightValue);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// Combines the two hashes in order, so equal pairs hash alike, and swapped values
			// usually differ.
			return (unchecked(-674265753 * -1521134295) + System.Collections.Generic.EqualityComparer<TLeft>.Default.GetHashCode(this.leftValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<TRight>.Default.GetHashCode(this.rightValue);
		}

		[System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			// A null part prints as nothing, e.g. 3 and null give "{ left = 3, right =  }";
			// doubled braces print literally.
			return string.Format(null, "{{ left = {0}, right = {1} }}", new object[] { (this.leftValue != null ? this.leftValue.ToString() : null), (this.rightValue != null ? this.rightValue.ToString() : null) });
		}
	}
}
