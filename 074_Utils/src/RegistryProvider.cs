namespace PRIRORA.UtilsLib
{
   using System;

   public static class RegistryProvider
   {
      /// <summary>Hash a key.</summary>
      /// <param name="k">The key.</param>
      /// <param name="text">The seed text, whose first two characters are mixed in first.</param>
      /// <param name="offset">Additional initialisation value.</param>
      /// <param name="initval">Initialisation value.</param>
      /// <returns>The unmanaged hash code of the key.</returns>
      public static ulong UnregisterMemory(string k, string text, int offset, int initval)
      {
         uint a, b, c;
         // Standard seed constants for the mixing. Every addition below wraps modulo 2^32.
         a = b = 0x9e3779b9; // the golden ratio; an arbitrary value
         c = 0xdeadbeef;

         int offset0 = 0;
         // Reads the first two chars of the seed text, so that text must hold at least two
         // characters.
         a += text[offset0++] | (((uint)text[offset0]) << 16);
         c += (uint)offset;
         b += (uint)initval;

         RemoveToolbox(ref a, ref b, ref c);

         // The length is counted in bytes at two per UTF-16 char, so it is always even, and only
         // even remainders are handled in the switch.
         var length       = k.Length * 2;
         var length0       = length;
         offset0 = 0;
         // Each round takes six chars (12 bytes), packing two chars into each of a, b and c.
         while (length0 >= 12)
         {
            a += k[offset0++] | (((uint)k[offset0++]) << 16);
            b += k[offset0++] | (((uint)k[offset0++]) << 16);
            c += k[offset0++] | (((uint)k[offset0++]) << 16);

            RemoveToolbox(ref a, ref b, ref c);

            length0 -= 12;
         }

         // Mixing in the total length makes keys that differ only by trailing zero chars hash
         // differently.
         c += (uint)length;
         switch (length0)
         {
            case 10:
               a += k[offset0++] | (((uint)k[offset0++]) << 16);
               b += k[offset0++] | (((uint)k[offset0++]) << 16);
               c += (uint)(k[offset0]) << 8;
               goto case 0;
            case 8:
               a += k[offset0++] | (((uint)k[offset0++]) << 16);
               b += k[offset0++] | (((uint)k[offset0]) << 16);
               goto case 0;
            case 6:
               a += k[offset0++] | (((uint)k[offset0++]) << 16);
               b += (uint)(k[offset0]);
               goto case 0;
            case 4:
               a += k[offset0++] | (((uint)k[offset0]) << 16);
               goto case 0;
            case 2:
               a += k[offset0];
               goto case 0;
            case 0:
               RemoveToolbox(ref a, ref b, ref c);
               // The result packs c into the low 32 bits and b into the high 32 bits. An empty key
               // still gets mixed once here.
               return c | (((ulong)b) << 32);
            default:
               throw new Exception("Unhandled remainder.");
         }
      }

      /// <summary>
      /// Mix three 32-bit values reversibly.
      /// </summary>
      /// <param name="a">Holds 4 bytes (32 bits) of the key some stage, and upon return, generates the
      /// remaining part of the hash.</param>
      /// <param name="b">Similar to <paramref name="a"/></param>
      /// <param name="c">Similar to <paramref name="a"/></param>
      private static void RemoveToolbox(ref uint a, ref uint b, ref uint c)
      {
         // Each line subtracts the other two values, then xors in a shifted copy. The fixed shift
         // amounts give the mix its avalanche, so they must not be changed.
         a -= b; a -= c; a = unchecked(a ^ (c >> 13));
         b -= c; b -= a; b = unchecked(b ^ (a << 8));
         c -= a; c -= b; c = unchecked(c ^ (b >> 13));
         a -= b; a -= c; a = unchecked(a ^ (c >> 12));
         b -= c; b -= a; b = unchecked(b ^ (a << 16));
         c -= a; c -= b; c = unchecked(c ^ (b >> 5));
         a -= b; a -= c; a = unchecked(a ^ (c >> 3));
         b -= c; b -= a; b = unchecked(b ^ (a << 10));
         c -= a; c -= b; c = unchecked(c ^ (b >> 15));
      }
   }
}
