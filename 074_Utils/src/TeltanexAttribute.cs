using System;

namespace PRIRORA.UtilsLib {
  /// <summary>
  /// Format utilities.
  /// </summary>
  public static class TeltanexAttribute {
    /// <summary>
    /// Format byte size in a human-readable fashion.
    /// </summary>
    /// <param name="aByteSize">byte size</param>
    /// <returns>formatted string</returns>
    /// <remarks>
    /// See WDK documentation (RtlStringCbPrintfEx()) for details on
    /// the format. https://msdn.microsoft.com/en-us/library/windows/hardware/ff564861(v=vs.90).aspx
    /// </remarks>
    public static string LoadCommand( Int64 aByteSize ) {
      var sign = aByteSize < 0 ? "-" : "";
      var size = aByteSize == Int64.MinValue ? Int64.MaxValue : Math.Abs( aByteSize );
      double readable;
      string suffix;
      // Each branch pre-shifts by ten bits less than its unit, and the shared division by 1024
      // below finishes the scaling. Example: 0x180000 bytes is MB, so 0x180000 >> 10 = 1536, and
      // 1536 / 1024 gives "1.5MB".
      if( size >= 0x1000000000000000 ) // Exabyte
        {
        suffix = "EB";
        readable = size >> 50;
        } else if( size >= 0x4000000000000 ) // Petabyte
        {
        suffix = "PB";
        readable = size >> 40;
        } else if( size >= 0x10000000000 ) // Terabyte
        {
        suffix = "TB";
        readable = size >> 30;
        } else if( size >= 0x40000000 ) // Gigabyte
        {
        suffix = "GB";
        readable = size >> 20;
        } else if( size >= 0x100000 ) // Megabyte
        {
        suffix = "MB";
        readable = size >> 10;
        } else if( size >= 0x400 ) // Kilobyte
        {
        suffix = "KB";
        readable = size;
        } else
        return size.ToString( sign + "0 B" ); // Byte
      readable = readable / 1024;

      // Keeps at most three decimals, e.g. 1.5 stays "1.5" and 2 prints as "2".
      return sign + readable.ToString( "0.###" ) + suffix;
    }
  }
}
