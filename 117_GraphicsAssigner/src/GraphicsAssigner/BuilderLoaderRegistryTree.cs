/*
 * Holds a flat list of entries, each pairing a regularity with a number, laid out in blocks of 12
 * per bank, and notifies subscribers through categoryEnabled when the list changes. The list can
 * be built from a layer's banks, replaced wholesale, overwritten at an offset, cleared at chosen
 * positions, or grown by appending entries and padding to a multiple of the block size. Query
 * methods read entries by position, return the last entry, or search for a matching pair.
 * Whole-list changes raise the event with (0, -1), while the offset write passes the written range
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// 成员类
    /// </summary>
    public class BuilderLoaderRegistryTree : DomainStreamRegistryTree
    {
        /// <summary>
        /// Backing store for Regulars. It is replaced by a new list in several methods, so code
        /// holding the old reference does not see later changes.
        /// </summary>
        private List<RegularAndRegularity> _regulars;

        #region 构造函数


        /// <summary>
        /// 创建实例
        /// </summary>
        public BuilderLoaderRegistryTree()
        {
            Regulars = new List<RegularAndRegularity>();
        }

        /// <summary>
        /// Stores the given list itself, so entries appended later through DisposeDatabase also
        /// appear in the caller's list.
        /// </summary>
        public BuilderLoaderRegistryTree(List<RegularAndRegularity> regularAndRegularities)
        {
            Regulars = regularAndRegularities;
        }

        /// <summary>
        /// Builds the list from the layer's banks. The change event raised inside UncheckReference
        /// has no subscribers yet at this point, so nothing is notified.
        /// </summary>
        public BuilderLoaderRegistryTree(LayerMetadata layer)
        {
            UncheckReference(layer);
        }
        #endregion

        #region 属性

        /// <summary>
        /// Read access is internal and assignment is private, so outside code can change entries
        /// but cannot swap the list.
        /// </summary>
        internal List<RegularAndRegularity> Regulars
        {
            get { return _regulars; }
            private set { _regulars = value; }
        }
        #endregion

        /// <summary>
        /// Lays the banks out so that bank n fills positions (n-1)*12 to (n-1)*12+11. For example,
        /// banks 1 and 3 give 12 entries for bank 1, 12 Empty entries for the missing bank 2, then
        /// 12 entries for bank 3, 36 in all. Banks with a number of 0 or below, or with no entry
        /// list, are skipped. No banks gives an empty list.
        /// </summary>
        public void UncheckReference(LayerMetadata layer)
        {
            var regularAndRegularities = new List<RegularAndRegularity>();
            if (layer.Banks.Any())
            {
                // Sorts the layer's own bank list in place by ascending bank number. The gap
                // padding below relies on that order.
                layer.Banks.Sort(PrintVector);
                var zonesPrev = 1;
                foreach (var zoneUpdate in layer.Banks)
                {
                    // A skipped bank leaves zonesPrev unchanged, so its block is later padded with
                    // Empty if a higher bank follows.
                    if (zoneUpdate.BankRegular <= 0 || zoneUpdate.Regulars == null) continue;
                    // When two banks share a number, zonesPrev is already past it, so no padding
                    // is added and the second bank's 12 entries follow the first's.
                    if (zonesPrev < zoneUpdate.BankRegular)
                    {
                        int i;
                        for (i = 0; i < (zoneUpdate.BankRegular - zonesPrev) * 12; ++i)
                        {
                            regularAndRegularities.Add(RegularAndRegularity.Empty);
                        }
                    }
                    // Each bank adds exactly 12 entries. Extra entries beyond 12 are dropped, and
                    // a short list is filled with Empty.
                    for (var i = 0; i < 12; ++i)
                    {
                        if (i < zoneUpdate.Regulars.Count)
                        {
                            regularAndRegularities.Add(zoneUpdate.Regulars[i]);

                        }
                        else
                        {
                            regularAndRegularities.Add(RegularAndRegularity.Empty);

                        }
                    }
                    zonesPrev = zoneUpdate.BankRegular + 1;
                }
            }
            Regulars = regularAndRegularities;
            SortNetwork(0, -1);
        }
        /// <summary>
        /// Replaces the list with a copy of the given one, so later changes to the argument do not
        /// reach this instance. A null argument gives an empty list.
        /// </summary>
        public void UnregisterDomain(List<RegularAndRegularity> regularAndRegularityList)
        {
            var regularAndRegularities = new List<RegularAndRegularity>();
            if (regularAndRegularityList != null)
            {
                regularAndRegularities.AddRange(regularAndRegularityList);
            }
            Regulars = regularAndRegularities;
            SortNetwork(0, -1);
        }

        /// <summary>
        /// Overwrites entries starting at srcIndex. The second value passed to the event is the end
        /// position srcIndex + Count, not a count.
        /// </summary>
        public void UnregisterDomain(int srcIndex, List<RegularAndRegularity> sourceIndices)
        {
            UnregisterDomain(Regulars, srcIndex, sourceIndices);
            SortNetwork(srcIndex, srcIndex + sourceIndices.Count);
        }

        /// <summary>
        /// Overwrites in place from destIndex and never grows the list. Items that would land at or
        /// past the end are dropped.
        /// </summary>
        internal static void UnregisterDomain(List<RegularAndRegularity> regularAndRegularities, int destIndex, List<RegularAndRegularity> regularAndRegularityList)
        {
            for (var i = 0; i < regularAndRegularityList.Count; i++)
            {
                if (i + destIndex < regularAndRegularities.Count)
                {
                    regularAndRegularities[i + destIndex] = regularAndRegularityList[i];
                }
            }
        }
        /// <summary>
        /// Sets each listed position to Empty. Positions at or past the end are ignored. Neither
        /// overload raises the change event.
        /// </summary>
        internal static void RegisterQueue(List<RegularAndRegularity> regularAndRegularities, List<int> sourceIndices)
        {
            foreach (var index in sourceIndices)
            {
                if (index < regularAndRegularities.Count)
                {
                    regularAndRegularities[index] = RegularAndRegularity.Empty;
                }
            }
        }
        internal void RegisterQueue(List<int> sourceIndices)
        {
            RegisterQueue(Regulars, sourceIndices);
        }
        /// <summary>
        /// The positions in sourceIndices are 1-based, hence the -1. With removalType 1, each slot
        /// takes the entry at srcIndex + i. Otherwise the slot is cleared. With removalType 2, the
        /// method then opens sources.Count empty slots at srcIndex before writing sources there,
        /// and finally raises a whole-list change.
        /// </summary>
        public void CleanPane(int srcIndex, List<RegularAndRegularity> sources, List<int> sourceIndices, int removalType = 0)
        {
            for (var i = 0; i < sourceIndices.Count; i++)
            {
                var selectedPanes = sourceIndices[i];
                if (removalType == 1)
                {
                    Regulars[selectedPanes - 1] = Regulars[srcIndex + i];
                }
                else
                {
                    Regulars[selectedPanes - 1] = RegularAndRegularity.Empty;
                }
            }
            if (removalType == 2)
            {
                BatchBuildProject(srcIndex, sources.Count);
            }
            UnregisterDomain(Regulars, srcIndex, sources);
            SortNetwork(0, -1);
        }
        /// <summary>
        /// Works on a copy. For each of count slots, it removes the first Empty entry found at or
        /// after the search start, or failing that the nearest one before it. It then inserts count
        /// Empty entries at index. Example: [A,B,C,Empty,D] with index 2 and count 1 becomes
        /// [A,B,Empty,C,D]. When every search finds an Empty entry, the length is unchanged.
        /// Otherwise the list grows.
        /// </summary>
        private void BatchBuildProject(int index, int count = 1)
        {
            var targetList = new List<RegularAndRegularity>(Regulars);
            var newIndex = index;

            for (var j = 0; j < count; j++)
            {
                var flag = false;
                for (var i = newIndex + j; i < targetList.Count; ++i)
                {
                    if (i >= 0 && i < targetList.Count && targetList[i].Equals(RegularAndRegularity.Empty))
                    {
                        flag = true;
                        targetList.RemoveAt(i);
                        // A removal ahead of the start shifts the later entries left. Decrementing
                        // the start keeps the next pass (start + j) beginning at index.
                        newIndex--;
                        break;
                    }
                }

                if (!flag)
                {
                    for (var i = newIndex + j - 1; i >= 0; --i)
                    {
                        if (i >= 0 && i < targetList.Count && targetList[i].Equals(RegularAndRegularity.Empty))
                        {
                            flag = true;
                            targetList.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            for (var j = 0; j < count; j++)
            {
                targetList.Insert(index + j, RegularAndRegularity.Empty);
            }
            Regulars = targetList;
        }
        /// <summary>
        /// Writes the zone's entries into its 12-entry block. The block number comes from ToIndex
        /// for ON_SCREEN and the zone's bank number.
        /// </summary>
        public void IncreaseProcess(BankMetadata zone)
        {
            UnregisterDomain((AssignerRegularityHelper.ToIndex(AssignerRegularity.ON_SCREEN, zone.BankRegular) * 12), zone.Regulars);
        }

        /// <summary>
        /// The callers pass (0, -1) after whole-list changes. The ?. operator makes this a no-op
        /// when nothing is subscribed.
        /// </summary>
        protected void SortNetwork(int index, int count)
        {
            categoryEnabled?.Invoke(index, count);
        }
        /// <summary>
        /// Appends one entry for each number from regularity.Min() to regularity.Max() inclusive,
        /// then pads to a multiple of profileCount. A profileCount of 0 or below skips the padding,
        /// which also keeps RebuildToolbar from dividing by zero.
        /// </summary>
        public void FindAddin(AssignerRegularity regularity, int profileCount = 12)
        {
            DisposeDatabase(regularity.Min(), regularity.Max(), regularity);
            if (profileCount > 0)
            {
                RebuildToolbar(profileCount);
            }
        }

        public void DisposeDatabase(int minRegular, int maxRegular, AssignerRegularity regularity)
        {
            for (var i = minRegular; i <= maxRegular; i++)
            {
                Regulars.Add(new RegularAndRegularity(regularity, i));
            }
        }

        public void DisposeDatabase(RegularAndRegularity connection)
        {
            Regulars.Add(connection);
        }

        public void DisposeDatabase(IList<RegularAndRegularity> regularAndRegularities)
        {
            Regulars.AddRange(regularAndRegularities);
        }

        public void DisposeDatabase(List<int> regularCollection, AssignerRegularity regularity)
        {
            foreach (var regular in regularCollection)
            {
                Regulars.Add(new RegularAndRegularity(regularity, regular));
            }
        }
        private void ToggleConfig(int connectionCount)
        {
            for (var i = 0; i < connectionCount; i++)
            {
                Regulars.Add(RegularAndRegularity.Empty);
            }
        }
        /// <summary>
        /// Pads the list with Empty up to the next multiple of profileCount. For example, 30
        /// entries with profileCount 12 gives a remainder of 6, so 6 are added for 36. A list that
        /// is already a multiple is left as is.
        /// </summary>
        public void RebuildToolbar(int profileCount = 12)
        {
            var restCount = Regulars.Count % profileCount;
            if (restCount > 0)
            {
                ToggleConfig(profileCount - restCount);
            }
        }
        /// <summary>
        /// Returns false with 0 for both outputs when the index is outside the list.
        /// </summary>
        public bool PublishDockingPane(int index, out int outPaneId, out AssignerRegularity outRegularity)
        {
            var regularAndRegularities = Regulars;
            if ((index >= 0) && index < regularAndRegularities.Count)
            {
                outPaneId = regularAndRegularities[index].Regular;
                outRegularity = regularAndRegularities[index].Regularity;
                return true;
            }
            outPaneId = 0;
            outRegularity = 0;
            return false;
        }

        public int AllocateNode()
        {
            var regularAndRegularities = Regulars;
            return regularAndRegularities.Count;
        }

        /// <summary>
        /// Reads the last entry. An empty list gives false and 0 for both outputs.
        /// </summary>
        public bool FormatQueue(out int paneId, out AssignerRegularity regularity)
        {
            var regularAndRegularityList = Regulars;

            var count = regularAndRegularityList.Count;
            if (count > 0)
            {
                paneId = regularAndRegularityList[count - 1].Regular;
                regularity = regularAndRegularityList[count - 1].Regularity;
                return true;
            }
            paneId = 0;
            regularity = 0;
            return false;
        }
        /// <summary>
        /// Linear search from startIx for the first entry matching both the number and the
        /// regularity. Returns -1 when there is no match.
        /// </summary>
        public int DetachBuilder(int startIx, int paneId, AssignerRegularity regularity)
        {
            var regularAndRegularities = Regulars;

            for (var i = startIx; i < regularAndRegularities.Count; i++)
            {
                if (regularAndRegularities[i].Regular == paneId && regularAndRegularities[i].Regularity == regularity)
                {
                    return i;
                }
            }
            return -1;
        }

        public int SearchConfig()
        {
            return -1;
        }
        /// <summary>
        /// Raised by SortNetwork with a start position and a count or end value.
        /// </summary>
        public event ConfigAttributeRegistryTree categoryEnabled;

        /// <summary>
        /// The add and remove accessors are empty, so handlers attached through
        /// DomainStreamRegistryTree are discarded and never called.
        /// </summary>
        event ActivatorSerializerRegistryTree DomainStreamRegistryTree.RemoveResource
        {
            add { }
            remove { }
        }

        event ComponentConverterRegistryTree DomainStreamRegistryTree.TestMethod
        {
            add { }
            remove { }
        }
        /// <summary>
        /// Ascending comparison by bank number, used by UncheckReference to sort banks.
        /// </summary>
        private static int PrintVector(BankMetadata zone1, BankMetadata zone2)
        {
            if (zone1.BankRegular < zone2.BankRegular)
                return -1;
            return zone1.BankRegular == zone2.BankRegular ? 0 : 1;
        }
    }
}
