/*
 * An immutable pair of a control id and a function id compared by value. Equals, GetHashCode and
 * ToString follow the same scheme as the control/function group pair, using a different hash seed.
 */
using System.Collections.Generic;
using System.Diagnostics;



namespace PRIRORA.AssignerGroups
{
  sealed class XmlFileSet<TControlId, TFunctionId>  // this is an un-modified tuple
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TControlId controlIdValue;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly TFunctionId functionIdValue;

    public XmlFileSet(TControlId controlId, TFunctionId functionId)
    {
      this.controlIdValue = controlId;
      this.functionIdValue = functionId;
    }

    public TControlId controlId { get { return controlIdValue; } }
    public TFunctionId functionId { get { return functionIdValue; } }
    public override bool Equals(object value)
    {
      // Null or an object of another closed generic type becomes null here and gives false.
      XmlFileSet<TControlId, TFunctionId> tuple = value as XmlFileSet<TControlId, TFunctionId>;
      return tuple != null && EqualityComparer<TControlId>.Default.Equals(controlIdValue, tuple.controlIdValue) && EqualityComparer<TFunctionId>.Default.Equals(functionIdValue, tuple.functionIdValue);
    }
    public override int GetHashCode()
    {
      // Each part hash is folded in by multiply-and-add with the same comparers Equals uses, so
      // equal pairs always produce equal hashes.
      var hashCode = 1544339505;
      hashCode = hashCode * -1521134295 + EqualityComparer<TControlId>.Default.GetHashCode(controlIdValue);
      hashCode = hashCode * -1521134295 + EqualityComparer<TFunctionId>.Default.GetHashCode(functionIdValue);
      return hashCode;
    }
    /// <summary>
    /// The doubled braces produce literal braces, for example "{ controlId = C1, functionId = F1
    /// }".
    /// </summary>
    public override string ToString() => $@"{{ controlId = {this.controlIdValue}, functionId = {this.functionIdValue} }}";
  }
}
