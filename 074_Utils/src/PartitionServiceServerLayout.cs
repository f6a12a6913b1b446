/*
 * Reads a whole file into a byte array sized from the stream length, calling Read in a loop
 * because one call may return fewer bytes than asked.
 */
using System.IO;


namespace PRIRORA.UtilsLib
{
  public static class PartitionServiceServerLayout
  {
    public static byte[] EnablePane(string path)
    {
      byte[] buffer;
      using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        var length = (int) stream.Length;
        buffer = new byte[length];
        int read;
        int offset = 0;
        while ((read = stream.Read(buffer, offset, length - offset)) > 0)
          offset += read;
      }
      return buffer;
    }
  }
}
