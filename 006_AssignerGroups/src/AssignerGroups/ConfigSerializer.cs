using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// This base class will create a small ecosystem of Control and Function Groups,
    /// helper and selection functions (the functions that select either a yes/no, and multiple
    /// selection)
    /// Does not automatically serialize or deserialize the assignments or groups
    /// </summary>
    abstract public class ConfigSerializer
    {

        public static readonly NetworkFunctionId queryID = new NetworkFunctionId("No Function", (AssignerRegularity)23, 0, 0, AssignerFunctionLocation.AssigenrStart);

        public static readonly NetworkFunctionId activeFont = new NetworkFunctionId("LedOn", (AssignerRegularity)23, 0, 0, AssignerFunctionLocation.AssigenrStart);

        public static readonly NetworkFunctionId sessionCache = new NetworkFunctionId("LedOff", (AssignerRegularity)23, 0, 0, AssignerFunctionLocation.AssigenrStart);

        abstract protected void BuildControlGroups();

        abstract protected void BuildFunctionGroups();

        protected virtual void BuildSelectionFunctions() { }

        protected virtual void BuildHelperFunctions() { }

        /// <summary>
        /// Builds helper functions, Control Groups, Function Groups and selection functions, in that order
        /// </summary>
        public void AttachRegistry()
        {
            // Helper functions are built first so the group builders that follow can use them, and
            // selection functions come last, after both kinds of group exist.
            BuildHelperFunctions();
            BuildControlGroups();
            BuildFunctionGroups();
            BuildSelectionFunctions();
        }

#region Static function

        private static readonly Dictionary<int, DomainService> noFunctionGroups = new Dictionary<int, DomainService>();
        private static object noFunctionGroupsLock = new object();

        /// <summary>
        /// Utility function to create a whole collection of group ids, handle ranges of indexes
        /// </summary>
        /// <param name="regularity"></param>
        /// <param name="group"></param>
        /// <param name="indexStart">If left off, 0 is assumed</param>
        /// <param name="indexStop">If left off, only indexStart is used</param>
        /// <returns></returns>
        protected static IEnumerable<ComponentEditor> ToggleControl(AssignerRegularity regularity, int group, int indexStart = 0, int? indexStop = null)
        {

            // The count is indexStop - indexStart + 1, so indexStart 2 and indexStop 5 yield
            // indexes 2, 3, 4 and 5. A null indexStop yields only indexStart. An indexStop one
            // below indexStart yields nothing, and anything lower makes Enumerable.Range throw
            // ArgumentOutOfRangeException.
            return from index in Enumerable.Range(
                indexStart,
                indexStop == null ? 1 : ((int)indexStop - indexStart) + 1)
                   select new ComponentEditor(regularity, @group, index);

        }


        /// <summary>
        /// Produces one id per group and index pair, with groups as the outer loop. Groups 1 to 2
        /// with indexes 0 to 1 give (1,0), (1,1), (2,0), (2,1).
        /// </summary>
        protected static IEnumerable<ComponentEditor> ToggleControl(AssignerRegularity regularity, int? groupStart = null, int? groupStop = null, int indexStart = 0, int? indexStop = null)
        {
            //If no first group was supplied, start at the regularity's minimum
            int indexOne = groupStart ?? (int)(regularity.Min());

            //If no last group was supplied, stop at the regularity's maximum
            int indexEnd = groupStop ?? (int)(regularity.Max());

            // Both ends count, so groups 3 to 5 give 3. A groupStop one below groupStart gives no
            // ids, and a lower one makes Enumerable.Range throw.
            int indexCount = ((indexEnd - indexOne) + 1);


            // The query runs lazily, so the range checks run only when the result is enumerated,
            // not when this method is called.
            return from range in Enumerable.Range(indexOne, indexCount)
                   from index in ToggleControl(regularity, range, indexStart, indexStop)
                   select index;

        }



        /// <summary>
        /// Same range rules as ToggleControl, but builds DriveTable ids: indexStart 0 and indexStop
        /// 3 give four ids.
        /// </summary>
        protected static IEnumerable<DriveTable> AttachPage(AssignerRegularity regularity, int group, int indexStart = 0, int? indexStop = null)
        {

            return from index in Enumerable.Range(
                indexStart,
                indexStop == null ? 1 : ((int)indexStop - indexStart) + 1)
                   select new DriveTable(regularity, @group, index);
        }


        /// <summary>
        /// Walks every group from groupStart to groupStop and, inside each, every index from
        /// indexStart to indexStop. Null group bounds fall back to the regularity's Min and Max.
        /// </summary>
        protected static IEnumerable<DriveTable> AttachPage(AssignerRegularity regularity, int? groupStart = null, int? groupStop = null, int indexStart = 0, int? indexStop = null)
        {
            //If no first group was supplied, start at the regularity's minimum
            int indexOne = groupStart ?? (int)(regularity.Min());

            //If no last group was supplied, stop at the regularity's maximum
            int indexEnd = groupStop ?? (int)(regularity.Max());

            int indexCount = ((indexEnd - indexOne) + 1);


            return from range in Enumerable.Range(indexOne, indexCount)
                   from index in AttachPage(regularity, range, indexStart, indexStop)
                   select index;
        }

        /// <summary>
        /// Returns one shared group per count that holds count copies of queryID. Repeated calls
        /// with the same count return the same instance.
        /// </summary>
        protected static DomainService JoinSymbol(int count)
        {
            DomainService retVal;

            // The lock keeps two threads from both building a group for the same count, since the
            // second Add would throw on the duplicate key.
            lock (noFunctionGroupsLock)
            {

                if (!noFunctionGroups.TryGetValue(count, out retVal))
                {
                    retVal = new DomainService(string.Concat("NoFunctionsGroup", count), (AssignerRegularity)23, 0, 0);

                    // A count of zero or less stores a group with no entries.
                    for (int n = 0; n < count; ++n)
                        retVal.AttachPage(queryID);

                    noFunctionGroups.Add(count, retVal);
                }

            }

            return retVal;
        }
    }
    #endregion



}
