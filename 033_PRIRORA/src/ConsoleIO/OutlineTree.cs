/*
 * Holds two values as an immutable pair with value semantics: equality, hashing and the string
 * form all use both fields, compared through the default comparer of each type argument.
 */
using System.Collections.Generic;

namespace ConsoleIO
{
  internal sealed class OutlineTree<T0, T1>
  {
    private readonly T0 componentValue;

    private readonly T1 formatLabelValue;

    public OutlineTree(T0 componentValue, T1 formatLabelValue)
    {
      this.componentValue = componentValue;
      this.formatLabelValue = formatLabelValue;
    }

    public T0 component { get { return componentValue; } }

    public T1 formatLabel { get { return formatLabelValue; } }

    public override bool Equals(object value)
    {
      // The as cast yields null both for null and for any other type, including other type
      // arguments, so those cases return false.
      var other = value as OutlineTree<T0, T1>;
      return other != null
             && EqualityComparer<T0>.Default.Equals(componentValue, other.componentValue)
             && EqualityComparer<T1>.Default.Equals(formatLabelValue, other.formatLabelValue);
    }

    public override int GetHashCode()
    {
      // Mixes the values as ((seed * m) + h0) * m + h1 with m = -1521134295, so swapping the two
      // field values usually changes the hash.
      return (unchecked(1766414912 * -1521134295)
              + EqualityComparer<T0>.Default.GetHashCode(componentValue)) * -1521134295
             + EqualityComparer<T1>.Default.GetHashCode(formatLabelValue);
    }

    public override string ToString()
    {
      return string.Format(null,
                           "{{ component = {0}, formatLabel = {1} }}",
                           componentValue,
                           formatLabelValue);
    }
  }
}
