using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// Serializes the Csv file's contents in a way that preserves the empty columns.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class CsvDataArray {
        /// <summary>
        /// Internal class used to wrap each row in the csv data array.
        /// Do not use XmlElement in constructor, because Xml couldn't determine what order to create things, and as a result 
        /// num columns would be 0, but after serialization it was correct.
        /// </summary>
        [ProtoContract]
        [DataContract]
        private class ArrayContainer {

            /// <summary>
            /// The row hash weights each cell by its 1-based column, so swapping cells changes it.
            /// Cells ["a","b"] give hash(a)*1 + hash(b)*2. A null cell throws.
            /// </summary>
            public ArrayContainer (string[] array)
            {
                TheArray = array;
                int hashId = 0;
                if (TheArray != null) {
                    for (int columnId = 0; columnId < TheArray.Length; columnId++) {
                        hashId += (TheArray[columnId].GetHashCode () * (columnId + 1));
                    }
                }
                HashId = hashId;
            }

            /// <summary>
            /// The serializers use this constructor, then overwrite the array and hash with the
            /// stored values.
            /// </summary>
            public ArrayContainer () : this (new string [] {})
            {
            }

            #region Properties - default

            [ProtoMember (1)]
            [DataMember]
            // ReSharper disable once UnusedAutoPropertyAccessor.Local
            public string[] TheArray { get; private set; }

            /// <summary>
            /// The hash is stored rather than recomputed, because string hash codes are not
            /// guaranteed to be the same on every platform or process.
            /// </summary>
            [ProtoMember (2)]
            [DataMember]
            // ReSharper disable once UnusedAutoPropertyAccessor.Local
            public int HashId { get; set; }

            #endregion

            public override int GetHashCode ()
            {
                return HashId;
            }
        }

        [ProtoMember (1)]
        [DataMember]
        private int m_hashId;

        /// <summary>
        /// The list is created in its initializer and again in the private constructor, so it is
        /// never null even when a payload has no rows.
        /// </summary>
        [ProtoMember (2)]
        [DataMember]
        private readonly List<ArrayContainer> m_rows = new List<ArrayContainer> ();

        /// <summary>
        /// Rows with columns on constructs. Ensures that all rows are the same length.
        /// Assumes that rows are found in the right order - the 1st row is added first.
        /// </summary>
        public CsvDataArray (List<string[]> rowData)
        {

            // The widest row sets the column count; an empty input gives 0 columns and no rows. It
            // must be computed before any row is added, because AddRowData pads rows to this
            // width.
            NumColumns = rowData.Select (d => d.Length).DefaultIfEmpty (0).Max ();

            int rowDataOrderId = 1;
            foreach (string[] rd in rowData) {
                // Row weights start at 1, so row order changes the total. Sums may overflow, and
                // wrap silently in the default unchecked context.
                m_hashId += rowDataOrderId++ * AddRowData (rd); // Enumerating the order ensures the data isn't identical even while in a different order.
            }
        }

        /// <summary>
        /// Private constructor kept so the serializers can create the object.
        /// </summary>
        private CsvDataArray ()
        {
            m_rows = new List<ArrayContainer> ();
        }

        /// <summary>
        /// Returns Id identifying the data.
        /// </summary>
        public int HashId {
            get {
                return m_hashId;
            }
        }

        /// <summary>
        /// The data in the format that Csv might be expected to store it in, e.g. no lines end in "," and empty lines are empty.
        /// </summary>
        public string[][] Data {
            get {
                return m_rows.Select (r => r.TheArray).ToArray ();
            }
        }
        /// <summary>
        /// The number of rows in the data set.
        /// </summary>
        public int NumRows {
            get {
                return m_rows.Count;
            }
        }

        /// <summary>
        /// Number of columns in each row. Helpful for test console.
        /// </summary>
        [ProtoMember (3)]
        [DataMember]
        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        public int NumColumns { get; private set; }

        /// <summary>
        /// Utility function to add individual row. Makes sure that each row contains the same amount of columns.
        /// </summary>
        private int AddRowData (string[] rowData)
        {
            int numCols = rowData.Length;
            if (numCols < NumColumns) {
                // Short rows are padded with empty strings to full width; rows that are already
                // full width are stored as given.
                Array.Resize (ref rowData, NumColumns);
                for (int i = numCols; i < NumColumns; i++) {
                    rowData [i] = "";
                }
            }

            ArrayContainer newRow = new ArrayContainer(rowData);
            m_rows.Add (newRow);

            return newRow.HashId;
        }

        public override int GetHashCode ()
        {
            return HashId;
        }

        public override string ToString ()
        {
            var sb = new StringBuilder ();
            foreach (var container in m_rows) {
                foreach (string s in container.TheArray) {
                    // Each cell is wrapped in dashes so empty cells stay visible, e.g. "-a--"
                    // followed by "-".
                    sb.Append ("-" + s + "-");
                }
                sb.AppendLine ();
            }
            return sb.ToString ();
        }
    }
}
