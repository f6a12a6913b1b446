using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Orders strings so that digit runs compare by number, e.g. "file2" before "file10".
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        private readonly bool sortAscending;
        /// <summary>
        /// Grows with every distinct string compared and is never cleared.
        /// </summary>
        private readonly Dictionary<string, string[]> splitCache = new Dictionary<string, string[]>( );

        public NaturalStringComparer( bool ascending = true )//default to ascending order
        {
            sortAscending      = ascending;
        }

        private string[] Split( string value )
        {
            string[] result;

            lock ( splitCache )
            {
                if( !splitCache.TryGetValue( value, out result ) )
                {
                    // The capturing group keeps the digit runs in the result, e.g. "a12b" splits
                    // to "a", "12", "b", so parts line up by position.
                    var splitValues = Regex.Split( value, "([0-9]+)" );
                    result                 = splitValues;

                    splitCache.Add( value, result );
                }
            }
            return result;//cache split so no need to create it each time
        }

        int IComparer<string>.Compare( string a, string b )
        {
            if( a == b )
            {
                return 0;//strings equal
            }

            var aValues = Split( a );
            var     bValues = Split( b );

            for( var index = 0; index < aValues.Length && index < bValues.Length; index++ )
            {
                // go through all values in turn until we find one where there is a difference
                if( aValues[index] != bValues[index] )
                {
                    var compare = ComparePart( aValues[index], bValues[index] );
                    if( compare == 0 )
                    {
                        continue;
                    }
                    return sortAscending
                        ? compare
                        : -compare;
                }
            }

            // At this point we have reached the end of one of our strings, but
            //they might have trailing data, e.g. aValues="abc" bValues="abc123"
            int result;
            // Fewer parts sorts first, so "abc" comes before "abc123".
            if (bValues.Length > aValues.Length)
            {
                result = -1;
            }
            else if (aValues.Length > bValues.Length)
            {
                result = 1;
            }
            else
            {
                result = string.CompareOrdinal( a, b );//parts equal in value, so break the tie ordinally
            }

            //scale result for descending sort
            return sortAscending
                ? result
                : -result;
            
        }

        private static int ComparePart(string first, string second)
        {
            // Digit runs too long for an int fail TryParse and fall back to ordinal-by-culture
            // string comparison.
            if (!int.TryParse(first, out var firstNum))
            {
                //not integers so nothing more we can do but a string comparison
                //we don't need the result scaling as the calling code does this for us
                return first.CompareTo(second);
            }
            
            if (!int.TryParse(second, out var secondNum))
            {
                //not both numbers so can't do a numeric compare
                return first.CompareTo(second);//doesn't need scaling
            }

            //we have two numbers so do a numeric compare
            return firstNum.CompareTo(secondNum);
        }

        /// <summary>
        /// Shared instances share one split cache; it is locked, so concurrent use is allowed.
        /// </summary>
        public static NaturalStringComparer Ascending = new NaturalStringComparer(); // default ascending case sensitive
        public static NaturalStringComparer Descending = new NaturalStringComparer( false ); // descending case sensitive
    }
}
