namespace PRIRORA.GenericFunctionLib
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Represents an immutable pair of values.
  /// </summary>
  /// <typeparam name="T0">The type of the first value.</typeparam>
  /// <typeparam name="T1">The type of the second value.</typeparam>
  internal sealed class XmlFileServiceRegistryTree<T0, T1>
  {
    /// <summary>The first value.</summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 leftValue;

    /// <summary>The second value.</summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 rightValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlFileServiceRegistryTree{T0, T1}" /> class.
    /// </summary>
    /// <param name="left">The first value.</param>
    /// <param name="right">The second value.</param>
    [DebuggerHidden]
    public XmlFileServiceRegistryTree(T0 left, T1 right)
    {
      // Both fields are readonly, but the referenced objects can still change, which alters
      // equality and hash code.
      this.leftValue = left;
      this.rightValue = right;
    }

    /// <summary>Gets the first value.</summary>
    public T0 left
    {
      get
      {
        return this.leftValue;
      }
    }

    /// <summary>Gets the second value.</summary>
    public T1 right
    {
      get
      {
        return this.rightValue;
      }
    }

    /// <summary>Returns a string that represents the current object.</summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    [DebuggerHidden]
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();

      stringBuilder.Append("{ left = ");
      // A null value appends nothing, so a null left shows as "{ left = , right = ... }".
      stringBuilder.Append(this.leftValue);
      stringBuilder.Append(", right = ");
      stringBuilder.Append(this.rightValue);
      stringBuilder.Append(" }");

      return stringBuilder.ToString();
    }

    /// <summary>Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.</summary>
    /// <param name="value">The <see cref="T:System.Object" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
    /// </returns>
    [DebuggerHidden]
    public override bool Equals(object value)
    {
      XmlFileServiceRegistryTree<T0, T1> other = value as XmlFileServiceRegistryTree<T0, T1>;

      // The values are compared with the default comparers, so null on both sides counts as equal.
      return other != null && EqualityComparer<T0>.Default.Equals(this.leftValue, other.leftValue)
             && EqualityComparer<T1>.Default.Equals(this.rightValue, other.rightValue);
    }

    /// <summary>Returns a hash code for this instance.</summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    [DebuggerHidden]
    public override int GetHashCode()
    {
      // Hash combine: h = -1521134295 * h + hash(value), computed first for left and then for
      // right; the order matters, so (a, b) and (b, a) usually hash differently.
      int returnCode = -1876593290;

      // The multiply is unchecked and wraps on overflow instead of throwing.
      returnCode = (-1521134295 * returnCode) + EqualityComparer<T0>.Default.GetHashCode(this.leftValue);
      returnCode = (-1521134295 * returnCode) + EqualityComparer<T1>.Default.GetHashCode(this.rightValue);

      return returnCode;
    }
  }
}
