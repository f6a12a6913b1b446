/*
 * Describes meters as named arrays of dB segment values, plus a list that totals their segments.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.USBTiles.Utils
{
   public class MeterInfo
   {
      public string Name;
      public double[] Segments;

      // Len Method: Count
      public int SegmentCount { get { return Segments.Length; } }
      // Len Method : First<>()
      public double MinMeterdB { get { return Segments.First(); } }
      // Len Method : Last<>()
      public double MaxMeterdB { get { return Segments.Last(); } }
      /// <summary>
      /// One below the first segment, so a first segment of -60 gives -61; an empty Segments array
      /// makes First throw InvalidOperationException.
      /// </summary>
      public double InitialMeterdB { get { return MinMeterdB - 1; } }
   }

   public class TileStripMeterSectionsInfo : List<MeterInfo>
   {
      // Len Method: Sum
      public int TotalSegments { get { return this.Sum(p => p.SegmentCount); } }
   }
}
