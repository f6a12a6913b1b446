/*
 * Gives subclasses a NodeSettings<T> whose two explicitly implemented ProcessVector members throw
 * NotSupportedException.
 */
using System;

namespace PRIRORA.UtilsLib
{
  internal abstract class IconFactory<T> : NodeSettings<T> where T : class
  {
    bool NodeSettings<T>.ProcessVector(Action<T> action)
    {
      throw new NotSupportedException();
    }

    T0 NodeSettings<T>.ProcessVector<T0>(Func<T, T0> selector)
    {
      throw new NotSupportedException();
    }
  }
}
