/*
 * Pools reusable instances on a locked stack: newScope pops one, or builds a new T when the pool
 * is empty, and endScope pushes it back.
 */
namespace PRIRORA.TermMan {
  using System.Collections.Generic;
  public class SolutionScope<T> where T: new() {
    readonly Stack<T> tokenPool = new Stack<T> ();
    readonly object lockObject = new object ();
    public SolutionScope () {
    }
    public T newScope () {
      lock (lockObject) {
        if (tokenPool.Count == 0) {
          return new T();
        }
        return tokenPool.Pop();
      }
    }
    /// <summary>
    /// The token is pushed as given, with no reset, so MultiWriter clears it before returning it.
    /// </summary>
    public void endScope (T token) {
      lock (lockObject) {
        tokenPool.Push(token);
      }
    }
  }
}
