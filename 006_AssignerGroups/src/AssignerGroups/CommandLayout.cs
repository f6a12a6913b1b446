/*
 * An immutable pair of a control group and a function group with value equality, so it can be used
 * as a dictionary or set key. Equals compares both parts with their default comparers. GetHashCode
 * combines hashes from the same comparers, so equal pairs hash alike.
 */
using System.Collections.Generic;
using System.Diagnostics;



namespace PRIRORA.AssignerGroups
{
  sealed class CommandLayout<TControlGroup, TFunctionGroup>  // this is an un-modified tuple
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TControlGroup controlGroupValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TFunctionGroup functionGroupValue;

    public CommandLayout(TControlGroup containedControlGroup, TFunctionGroup containedFunctionGroup)
    {
      this.controlGroupValue = containedControlGroup;
      this.functionGroupValue = containedFunctionGroup;
    }

    public TControlGroup containedControlGroup { get { return controlGroupValue; } }
    public TFunctionGroup containedFunctionGroup { get { return functionGroupValue; } }
    public override bool Equals(object value)
    {
      // The `as` cast yields null for null or any other type, so those compare unequal.
      CommandLayout<TControlGroup, TFunctionGroup> tuple = value as CommandLayout<TControlGroup, TFunctionGroup>;
      return tuple != null && EqualityComparer<TControlGroup>.Default.Equals(controlGroupValue, tuple.controlGroupValue) && EqualityComparer<TFunctionGroup>.Default.Equals(functionGroupValue, tuple.functionGroupValue);
    }
    public override int GetHashCode()
    {
      // The fixed seed is repeatedly multiplied and a part hash added; the products are expected
      // to wrap on overflow, as they do in C#'s default unchecked context.
      var hashCode = -784656359;
      hashCode = hashCode * -1521134295 + EqualityComparer<TControlGroup>.Default.GetHashCode(controlGroupValue);
      hashCode = hashCode * -1521134295 + EqualityComparer<TFunctionGroup>.Default.GetHashCode(functionGroupValue);
      return hashCode;
    }
    /// <summary>
    /// Doubled braces in the interpolated string print literal braces, giving for example "{
    /// containedControlGroup = A, containedFunctionGroup = B }".
    /// </summary>
    public override string ToString() => $@"{{ containedControlGroup = {this.controlGroupValue}, containedFunctionGroup = {this.functionGroupValue} }}";
  }
}
