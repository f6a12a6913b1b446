/*
 * Computes a 64-bit hash of a text, seeded by two integers and the first two characters of a
 * second string. The seed values are mixed once. The text is then fed in as 16-bit characters, two
 * per state word, and a final Mix gives the result, with b in the upper and c in the lower 32
 * bits.
 */
using System;

namespace PRIRORA.UtilsLib {
  public static class DatabaseConverter {
    /// <summary>
    ///   Jenkins Lookup3 hash algorithm Note: translation from C++ to C# required
    ///   making some lexical modifications. This implementation is based on the
    ///   2006 version of the algorithm, and NOT the more recent optimized version
    ///   
    ///   Source: http://en.wikipedia.org/wiki/Jenkins_hash_function
    /// </summary>
    public static ulong LoadCommand( string aText, string aInput, int aFirstMagicNumber, int aSecondMagicNumber ) {
      unchecked {
        UInt32 a;
        UInt32 b;
        a = b = 0x9e3779b9;
        UInt32 c = 0xdeadbeef;

        var keyPos = 0;
        c += ( UInt32 ) aFirstMagicNumber;

        /*------------------------------------------------- mix in the input characters */
        {
          // Only the first two characters of aInput are used, with the second shifted into the
          // upper 16 bits, so aInput needs at least two characters or indexing throws.
          var aValue = aInput[ keyPos++ ];
          a = ( UInt32 ) ( a + aValue );
          a = ( UInt32 ) ( a + ( UInt32 ) ( aInput[ keyPos ] << 16 ) );
        }

        b = ( UInt32 ) ( b + ( UInt32 ) aSecondMagicNumber );

        Mix( ref a, ref b, ref c );

        /*------------------------------------------------- handle most of the key */
        var textLength = aText.Length * 2;
        var length = textLength;
        keyPos = 0;

        while( length >= 12 ) {
          {
            var aValue = aText[ keyPos++ ];
            a = ( UInt32 ) ( a + aValue );
            a = ( UInt32 ) ( a + ( UInt32 ) ( aText[ keyPos++ ] << 16 ) );
          }

          {
            var aValue = aText[ keyPos++ ];
            b = ( UInt32 ) ( b + aValue );
            b = ( UInt32 ) ( b + ( UInt32 ) ( aText[ keyPos++ ] << 16 ) );
          }

          {
            var aValue = aText[ keyPos++ ];
            c = ( UInt32 ) ( c + aValue );
            c = ( UInt32 ) ( c + ( UInt32 ) ( aText[ keyPos++ ] << 16 ) );
          }
          Mix( ref a, ref b, ref c );
          length -= 12;
        }
        // The byte length is folded into c, so texts that differ only by trailing zero characters
        // still hash differently.
        c = ( UInt32 ) ( c + ( UInt32 ) textLength );

        /*--------------------------------------- handle the last 11 bytes */
        switch( length ) {
        case 10:
          a += aText[ keyPos++ ];
          a += ( UInt32 ) ( aText[ keyPos++ ] << 16 );
          b += aText[ keyPos++ ];
          b += ( UInt32 ) ( aText[ keyPos++ ] << 16 );
          // With five characters left, the last one is shifted by 8 and added to c.
          c += ( UInt32 ) ( aText[ keyPos ] << 8 );
          break;

        case 8:
          a += aText[ keyPos++ ];
          a += ( UInt32 ) ( aText[ keyPos++ ] << 16 );
          b += aText[ keyPos++ ];
          b += ( UInt32 ) ( aText[ keyPos ] << 16 );
          break;

        case 6:
          a += aText[ keyPos++ ];
          a += ( UInt32 ) ( aText[ keyPos++ ] << 16 );
          b += aText[ keyPos ];
          break;

        case 4:
          a += aText[ keyPos++ ];
          a += ( UInt32 ) ( aText[ keyPos ] << 16 );
          break;

        case 2:
          a += aText[ keyPos ];
          break;

        case 0:
          break;

        default:
          throw new Exception( "Unhandled remainder." );
        }

        Mix( ref a, ref b, ref c );

        // For example, b = 1 and c = 2 give 0x0000000100000002.
        return ( ( ulong ) b << 32 ) | c;
      }
    }

    /// <summary>
    ///   Mixes the three hash state values.
    /// </summary>
    private static void Mix( ref UInt32 a, ref UInt32 b, ref UInt32 c ) {
      // Every step wraps around in 32 bits; unchecked keeps this from throwing even when overflow
      // checking is enabled for the build.
      unchecked {
        a -= b;
        a -= c;
        a ^= ( c >> 13 );
        b -= c;
        b -= a;
        b ^= ( a << 8 );
        c -= a;
        c -= b;
        c ^= ( b >> 13 );
        a -= b;
        a -= c;
        a ^= ( c >> 12 );
        b -= c;
        b -= a;
        b ^= ( a << 16 );
        c -= a;
        c -= b;
        c ^= ( b >> 5 );
        a -= b;
        a -= c;
        a ^= ( c >> 3 );
        b -= c;
        b -= a;
        b ^= ( a << 10 );
        c -= a;
        c -= b;
        c ^= ( b >> 15 );
      }
    }
  }
}
