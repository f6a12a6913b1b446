/*
 * Holds named series of doubles, plus a list of such series whose TotalCount adds up the lengths
 * of all the series.
 */
namespace USBTiles
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using System.Collections.Generic;
    using System.Linq;
    
    public class NamedValueSeries
    {
        public string name;
        public double[] values;
        public NamedValueSeries()
        {
        }
        /// <summary>
        /// Throws if values was never assigned, because the constructor leaves the field null.
        /// </summary>
        public int Count
        {
            get
            {
                return this.values.Length;
            }
        }
        /// <summary>
        /// First and Last throw InvalidOperationException when values is empty.
        /// </summary>
        public double FirstValue
        {
            get
            {
                return this.values.First();
            }
        }
        public double LastValue
        {
            get
            {
                return this.values.Last();
            }
        }
        /// <summary>
        /// For example, values {5, 7} gives 4.
        /// </summary>
        public double FirstValueMinusOne
        {
            get
            {
                return (this.FirstValue - 1);
            }
        }
    }
    
    public class NamedValueSeriesList : System.Collections.Generic.List<NamedValueSeries>
    {
        public NamedValueSeriesList()
        {
        }

        /// <summary>
        /// Sums Count over each series, so an empty list gives 0, and any series with null values
        /// makes this throw.
        /// </summary>
        public int TotalCount
        {
            get
            {
                return this.Sum(series => series.Count);
            }
        }
    }
}
