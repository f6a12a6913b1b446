using System;
using System.Collections.Generic;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;

namespace AudioEngine
{
    /// <summary>
    /// Base class where props & display for Eq nonbiquad controls are all collected.
    /// </summary>
    public abstract class EmulatorSettings : RegistryEventArgs, StreamAttribute
    {
        private System.Collections.Generic.List<QueueSet> previousLog;

        /// <summary>
        /// Create an EqLevelManager to keep track of Prirora parameters needed to control any
        /// Eq collection on one device module.
        /// </summary>
        /// <param name="reader">PriroraAdministration object for this object.</param>
        /// <param name="devNum">Number of the Prirora device this EqLevelManager resides on.</param>
        /// <param name="eqCol">The first item to be managed.</param>
        protected EmulatorSettings(XmlFileFactory reader, Int32 devNum, QueueSet eqCol)
            :   base(reader, devNum)
        {
            // Starts with exactly one managed item.
            previousLog = new System.Collections.Generic.List<QueueSet>();
            previousLog.Add(eqCol);
        }

        /// <summary>
        /// Construct an EqLevelManager with a preconstructed eq list
        /// </summary>
        /// <param name="reader">An PriroraAdministration object for this object.</param>
        /// <param name="devNum">The number of the device module this EqLevelManger is for</param>
        /// <param name="eqList">A List object containing the items to be managed</param>
        public EmulatorSettings(XmlFileFactory reader, Int32 devNum, System.Collections.Generic.List<QueueSet> eqList)
            :   base(reader, devNum)
        {
            // Copies the list, so later changes to the caller's list do not reach this object.
            previousLog = new System.Collections.Generic.List<QueueSet>(eqList);
        }

        /// <summary>
        /// Read-only view of the managed items
        /// </summary>
        public System.Collections.Generic.IList<QueueSet> SortClient
        {
            get
            {
                // Read-only wrapper over the live list; callers cannot add or remove items.
                return previousLog.AsReadOnly();
            }
        }
    }
}
