/*
 * Reads a whole file into an array sized from the stream length, calling Read repeatedly, since it
 * may return fewer bytes than requested, until it returns 0.
 */
using System.IO;

namespace PRIRORA.UtilsLib
{
  public static class FileHelper
  {
    public static byte[] ReadAllBytes( string path )
    {
      byte[] buffer;
      using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
      {
        int length = (int) fileStream.Length;
        buffer = new byte[length];
        int bytesRead;
        for (int offset = 0; (bytesRead = fileStream.Read(buffer, offset, length - offset)) > 0; offset += bytesRead)
        {
        }
      }
      return buffer;
    }
  }
}
