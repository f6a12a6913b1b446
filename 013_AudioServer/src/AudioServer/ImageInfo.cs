/*
 * Builds a boolean generic function from three parts: a switch assigner function, a snapshot
 * storage bound to the node set's list bookmark, and a master/slave grouping picked by the
 * grouping mode. The constructor sets the initial value, picks the grouping, then hands all three
 * parts to SetFunctions. Hardware updates go to the node set kept at construction.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class ImageInfo
        : BoolGenericFunction
    {
        private readonly NodeSet nodeSet;

        /// <summary>
        /// The initial value is forced to false when the regularity is a slave regularity and the
        /// mode is childWrapper; for example, a slave regularity with childWrapper and defaultValue
        /// true starts false.
        /// </summary>
        public ImageInfo(
            string name,
            AssignerRegularity regularity,
            int index,
            int subIndex,
            bool defaultValue,
            NodeSet nodeSet,
            Stub groupingMode,
            string[] legends = null
        )
            : base(
                  ToValueArgs(AssignerRegularityHelper.IsSlaveRegularity(regularity) && groupingMode == Stub.childWrapper ? false : defaultValue),
                  false
            )
        {
            this.nodeSet = nodeSet;

            GenericGrouping grouping;

            // A groupingMode outside the two enum members throws here, before SetFunctions is
            // called.
            switch (groupingMode)
            {
                case Stub.outputCollection:
                    grouping = new LinkToMasterSlaveGenericGrouping(this);
                    break;
                case Stub.childWrapper:
                    grouping = new BoolRelativeMasterSlaveGenericGrouping(this);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("groupingMode");
            }

            // Null legends fall back to StandardLegends.InLegends; a null nodeSet throws when
            // ListBookmark is read.
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name,
                    regularity,
                    index,
                    subIndex,
                    legends ?? StandardLegends.InLegends,
                    this
                ),
                new SnapshotStorageGenericStorage(
                    this,
                    nodeSet.ListBookmark
                ),
                grouping
            );
        }

        static readonly BoolValueEventArgs trueArgs = BoolValueEventArgs.True;
        static readonly BoolValueEventArgs falseArgs = BoolValueEventArgs.False;
        private void Unused() { }

        #region Machines Stuff

        /// <summary>
        /// Returns one of two shared static instances, so no new args object is allocated per call.
        /// </summary>
        static BoolValueEventArgs ToValueArgs(bool value)
        {
            return value ? trueArgs : falseArgs;
        }

        protected override void UpdateHardware()
        {
            this.nodeSet.ReduceBuilder();
        }

        #endregion

        public enum Stub
        {
            outputCollection,
            childWrapper
        }
    }
}
