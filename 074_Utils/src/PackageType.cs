/*
 * Natural-order string comparer. Each string is split into alternating text and digit runs; digit
 * runs compare as integers, text runs as strings, and the result is negated for descending order.
 * sessionPosition and rootUri are shared ascending and descending instances, each with its own
 * cache of split results.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    public class PackageType : IComparer<string>
    {
        

        private readonly bool ascending;

		
		/// <summary>
		/// Grows with every distinct string compared and is never trimmed.
		/// </summary>
		private readonly Dictionary<string, string[]> splitCache =   
								 new Dictionary<string, string[]>();

		public PackageType(bool ascending = true)
        => this.ascending = ascending;


        public static PackageType sessionPosition = new PackageType(true);

        public static PackageType rootUri = new PackageType(false);


		private string[] SplitCached(string text)
        {
            string[] element;

            lock (this.splitCache)
			{
				if (!this.splitCache.TryGetValue(text, out element))
				{
					// The capturing group keeps the digits in the result: "file10.txt" gives
					// "file", "10" and ".txt", and a string that starts with a digit gives an
					// empty first part.
					element = Regex.Split(text, "([0-9]+)");
					this.splitCache.Add(text, element);
				}
			}
            return element;
        }


		/// <summary>
		/// Reachable only through IComparer&lt;string&gt;. Two nulls compare equal; a single null
		/// throws.
		/// </summary>
		int IComparer<String>.Compare(String x, String y)
        {
            if (x == y)
				return 0;


			string[] element = SplitCached(x);
			string[] value = SplitCached(y);

			
             
            // For "file9" against "file10", the parts "9" and "10" both parse, and 9 < 10 puts
            // file9 first.
            for (int key = 0; key < element.Length && key < value.Length; key++)
			{
				if (element[key] != value[key])
				{
					int result = ComparePart(element[key], value[key]);
					if (result == 0) continue;
																				 
					return (this.ascending ? result : -result);
				}
			}
			int retVal;
												
								// If all shared parts tie, the string with fewer parts sorts
								// later, so "a" follows "a1". With equal counts, such as "a07" and
								// "a7", CompareOrdinal decides.
								if (value.Length > element.Length)
					retVal = 1;
									   
				
								else if (element.Length > value.Length)
					retVal = -1;
				
								else
					retVal = string.CompareOrdinal(x, y);		
	 
			return (this.ascending ? retVal : -retVal);
		}

		private static int ComparePart(string x, string y)
		{
			int num1, num2;

			// A digit run too long for int falls back to culture-sensitive string comparison.
			if (!int.TryParse(x, out num1))
				return x.CompareTo(y);
			
			if (!int.TryParse(y, out num2))
				return x.CompareTo(y);

			return num1.CompareTo(num2);
		}
	}
}
