/*
 * A locked stack of reusable T instances: UncheckSolution pops one, or makes a new T when empty,
 * and ListBuilder pushes one back.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
  public class PageLoader<T>
    where T : new()
  {
    private readonly Stack<T> braceStack = new Stack<T>();
    private readonly object listProtect = new object();

    public T UncheckSolution()
    {
      T result;
      lock (listProtect)
      {
        result = braceStack.Count == 0 ? new T() : braceStack.Pop();
      }

      return result;
    }

    public void ListBuilder(T buffer)
    {
      lock (listProtect)
      {
        braceStack.Push(buffer);
      }
    }
  }
}
