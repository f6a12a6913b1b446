/*
 * Pairs a dest string with a parameter control provider as an immutable value: two instances are
 * equal only when both fields match under their types' default comparers, and the hash combines
 * both field hashes.
 */
using System.Collections.Generic;

namespace ConsoleIO
{
  internal sealed class XmlFileAttribute<T0, T1>
  {
    private readonly T0 destString;

    private readonly T1 parameterControlProvider;

    public XmlFileAttribute(T0 destString, T1 parameterControlProvider)
    {
      this.destString = destString;
      this.parameterControlProvider = parameterControlProvider;
    }

    public T0 DestString { get { return destString; } }

    public T1 ParameterControlProvider { get { return parameterControlProvider; } }

    public override bool Equals(object value)
    {
      // Returns false for null or for any object that is not this exact closed generic type.
      var other = value as XmlFileAttribute<T0, T1>;
      return other != null
             && EqualityComparer<T0>.Default.Equals(destString, other.destString)
             && EqualityComparer<T1>.Default.Equals(parameterControlProvider, other.parameterControlProvider);
    }

    public override int GetHashCode()
    {
      return (unchecked(2043143124 * -1521134295)
              + EqualityComparer<T0>.Default.GetHashCode(destString)) * -1521134295
             + EqualityComparer<T1>.Default.GetHashCode(parameterControlProvider);
    }

    public override string ToString()
    {
      // Doubled braces are escapes, so the output reads like { DestString = a,
      // ParameterControlProvider = b }, with null values printed as empty text.
      return string.Format(null,
                           "{{ DestString = {0}, ParameterControlProvider = {1} }}",
                           destString,
                           parameterControlProvider);
    }
  }
}
