/*
 * Immutable pair of a network identifier and a resource that compares by value, so it can serve as
 * a dictionary or set key. The constructor sets both fields once, Equals compares them with their
 * default comparers, and GetHashCode mixes both hashes, so equal pairs hash alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
  /// <summary>An immutable pair of a network identifier and a resource, compared by value</summary>
  internal sealed class ConditionScope<T0,T1>
  {
    /// <summary>
    /// The fields are hidden from the debugger so that only the networkId and resource properties
    /// show.
    /// </summary>
    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private readonly T0 networkIdValue;

    [DebuggerBrowsable (DebuggerBrowsableState.Never)]
    private readonly T1 resourceValue;

    public T0 networkId => networkIdValue;

    public T1 resource => resourceValue;

    #region Constructors

    /// <summary>Initialize a new instance of the <see cref="ConditionScope{T0,T1}"/> class</summary>
    [DebuggerHidden]
    public ConditionScope (T0 networkId, T1 resource)
    {
      this.networkIdValue = networkId;
      this.resourceValue = resource;
    }

    #endregion

    /// <inheritdoc />
    [DebuggerHidden]
    public override bool Equals (object value) =>
      value is ConditionScope<T0, T1> p &&
      EqualityComparer<T0>.Default.Equals (networkIdValue, p.networkIdValue) &&
      EqualityComparer<T1>.Default.Equals (resourceValue, p.resourceValue);

    /// <inheritdoc />
    [DebuggerHidden]
    public override int GetHashCode ()
    {
      var hashCode = -788459637;
      // Each step multiplies the running hash and adds the next field's hash; overflow wraps in
      // the default unchecked context, and a null field contributes the default comparer's hash of
      // 0 instead of throwing.
      hashCode = hashCode * -1521134295 + EqualityComparer<T0>.Default.GetHashCode (networkIdValue);
      hashCode = hashCode * -1521134295 + EqualityComparer<T1>.Default.GetHashCode (resourceValue);
      return hashCode;
    }

    /// <inheritdoc />
    [DebuggerHidden]
    public override string ToString () => $"{{ {nameof(networkId)} = {networkId}, {nameof(resource)} = {resource} }}";
  }
}
