using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan
{
  /// <summary>
  /// Mostly kludge: blocking version of StringReader.
  /// </summary>
  public class AssistantCollection : TextReader
  {
    /// <summary>
    /// Counts characters stored but not yet read; Read blocks on it until AttachNetwork has
    /// released one.
    /// </summary>
    private readonly Semaphore separator = new Semaphore(0, int.MaxValue);
    private readonly Semaphore free = new Semaphore(256, 256);
    private readonly char[] parameterSet = new char[256];
    private byte parameterId;
    private byte pagePath;

    public AssistantCollection()
    {
    }

    public void AttachNetwork(char separator)
    {
      // The byte indices wrap from 255 to 0, matching the 256-slot array, so the array is used as
      // a ring; it waits while 256 unread characters fill it.
      free.WaitOne();
      lock (parameterSet)
      {
        parameterSet[parameterId++] = separator;
      }
      this.separator.Release(1);
    }

    public override int Peek()
    {
      // Waits until a character is stored, and leaves it to Read.
      separator.WaitOne();
      separator.Release(1);
      return parameterSet[pagePath];
    }

    public override int Read()
    {
      separator.WaitOne();
      char c = parameterSet[pagePath++];
      free.Release(1);
      return c;
    }
  }
}
