using System;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
  /// <summary> Immutable filter data about a method name.  ToString outputs all the information about the filter. </summary>
  internal sealed class MethodNameFilter: ViewOptions, System.IEquatable<MethodNameFilter>
  {
    readonly System.String methodName;

    /// <summary> Method name. </summary>
    public System.String MethodName
    {
      get { return methodName; }
    }

    /// <summary> Provides a hash function appropriate for Dictionary lookup. </summary>
    public override int GetHashCode()
    {
      // Returns 0 for a null name so that it hashes consistently with Equals, where two null names
      // compare equal.
      if (MethodName == null)
        return 0;

      return MethodName.GetHashCode();
    }

    /// <summary> Provides an equality check appropriate for Dictionary lookup. </summary>
    public override bool Equals(object obj)
    {
      return Equals(obj as MethodNameFilter);
    }

    /// <summary> Provides an equality check appropriate for Dictionary lookup. </summary>
    public bool Equals(MethodNameFilter other)
    {
      if (other == null)
        return false;

      if (ReferenceEquals(other, this))
        return true;

      // Compares only the method name, so base ViewOptions state has no effect on dictionary
      // lookup.
      return other.MethodName == MethodName;
    }

    /// <summary> Prints the base information followed by the method name. </summary>
    public override System.String ToString()
    {
      return base.ToString() + System.String.Format("[\"{0}\"]", methodName);
    }
  }
}
