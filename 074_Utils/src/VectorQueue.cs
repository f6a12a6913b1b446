using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib {
  /// <summary>
  ///   A container storing reusable instances of type 'T' to alleviate burden
  ///   on the GC.
  /// </summary>
  /// <typeparam name="T0">reusable type</typeparam>
  public class VectorQueue< T0 > where T0 : ActionList, new() {
    private readonly bool stackInstances;
    private readonly Stack< T0 > storedInstances = new Stack< T0 >();
    private readonly object syncRoot = new object();

    /// <summary>
    ///   constructor
    /// </summary>
    public VectorQueue( bool aStackInstances = true ) {
      stackInstances = aStackInstances;
    }

    /// <summary>
    ///   Pop an object from the stack if one exists, or create a new one if not.
    /// </summary>
    /// <returns>A new instance of type 'T'.</returns>
    public T0 ListView() {
      // Creates a new instance when the pool is empty, so this call never blocks waiting for a
      // returned item.
      lock( syncRoot )
        if( storedInstances.Count == 0 )
          return new T0();
        else return storedInstances.Pop();
    }

    /// <summary>
    ///   Puts this instance back on the stack after doing some clean-up
    /// </summary>
    public void CleanFunction( T0 item ) {
      // The reset happens outside the lock, so the caller must not use the item after handing it
      // back.
      item.Reset();
      if( stackInstances )
        lock( syncRoot )
          storedInstances.Push( item );
    }
  }
}
