namespace AudioEngine
{
    using System.Collections.Generic;

    /// <summary>
    /// Implemented by classes that provide list of meter graphs, and meter graph display information.
    /// </summary>
    public interface SelectionQueue
    {
        #region Properties
        /// <summary>
        /// Gets a list of all meter graphs.
        /// </summary>
        IList<PartitionStream> MeterGraphIDList
        {
            // The list is read-only from here. Callers get the list itself, not a copy of it.
            get;
        }
        #endregion Properties
    }
}
