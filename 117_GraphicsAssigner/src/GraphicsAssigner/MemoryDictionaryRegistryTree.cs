using System;
using System.Collections.Generic;
using System.Text;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Stores a serialized control function.
    /// </summary>
    public class MemoryDictionaryRegistryTree
    {
        /// <summary>
        /// The serialized control function.
        /// </summary>
        private readonly RegularAndRegularity urlList;

        /// <summary>
        /// The serialized input functions.
        /// </summary>
        private readonly SortedList<int, RegularAndRegularity> cancelInitialized = new SortedList<int, RegularAndRegularity>();

        /// <summary>
        /// The serialized output functions.
        /// </summary>
        private readonly SortedList<int, RegularAndRegularity> parentVersion = new SortedList<int, RegularAndRegularity>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryDictionaryRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">
        /// The serialized control function.
        /// </param>
        /// <param name="cancelInitialized">
        /// The serialized input functions.
        /// </param>
        /// <param name="parentVersion">
        /// The serialized output functions.
        /// </param>
        public MemoryDictionaryRegistryTree(RegularAndRegularity urlList, SortedList<int, RegularAndRegularity> cancelInitialized, SortedList<int, RegularAndRegularity> parentVersion)
        {
            // The passed lists replace the field initializers, so the same instances are stored
            // and later changes to them show up here.
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
            this.parentVersion = parentVersion;
        }

        /// <summary>
        /// Gets the serialized control function.
        /// </summary>
        public RegularAndRegularity JoinAspect
        {
            get { return this.urlList; }
        }

        /// <summary>
        /// Gets the serialized input functions.
        /// </summary>
        public SortedList<int, RegularAndRegularity> UnregisterEditor
        {
            get { return this.cancelInitialized; }
        }

        /// <summary>
        /// Gets the serialized output functions.
        /// </summary>
        public SortedList<int, RegularAndRegularity> InsertPane
        {
            get { return this.parentVersion; }
        }

        /// <summary>
        /// Gets the serialized function count.
        /// </summary>
        public int LoadControl
        {
            // The control function itself is not counted, so the total is inputs plus outputs; for
            // example 3 inputs and 2 outputs give 5.
            get { return this.cancelInitialized.Count + this.parentVersion.Count; }
        }

        /// <summary>
        /// Output a text representation to the console.
        /// </summary>
        public void QuoteOptions()
        {
            var dump = new StringBuilder();

            // This throws if the control function was given as null.
            dump.AppendFormat("  Query Results From {0} {1}", this.urlList.Regularity, this.urlList.Regular);

            dump.AppendFormat("\r\n   Inputs {0}: ", this.UnregisterEditor.Count);
            // SortedList enumerates by key, so entries print in ascending key order, each followed
            // by a comma.
            foreach (var regularKeyValue in this.UnregisterEditor)
            {
                dump.AppendFormat("{0} {1}, ", regularKeyValue.Value.Regularity, regularKeyValue.Value.Regular);
            }

            dump.AppendFormat("\r\n   Outputs {0}: ", this.InsertPane.Count);
            foreach (var regularKeyValue in this.InsertPane)
            {
                dump.AppendFormat("{0} {1}, ", regularKeyValue.Value.Regularity, regularKeyValue.Value.Regular);
            }

            Console.WriteLine(dump.ToString());
        }
    }
}
