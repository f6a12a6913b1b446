/*
 * Enum function that selects one of several alternatives and stores its value in snapshot storage
 * resolved through the given menu stack. The constructor keeps the menu stack and installs an
 * assigner shown in the snapshot menu, the snapshot storage and no grouping. The currentPath event
 * is raised on every AssemblyFactory.ClearToolbar call. On hardware updates it is raised only
 * while the menu stack reports ChangeDevice.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Select one of a list of alternatives via a gated switch
    /// </summary>
    /// <typeparam name="outputID">An enumeration of alternatives for the function</typeparam>
    internal class ToolbarList<outputID> : EnumGenericFunction<outputID>, AssemblyFactory where outputID : struct
    {
        /// <summary>
        /// Kept so that each hardware update can check ChangeDevice.
        /// </summary>
        protected readonly MenuStack outputList;
        public ToolbarList(string source, AssignerRegularity wind, int value, int enter, string[] identifier,
            MenuStack theCount, EnumValueEventArgs<outputID> mainOutput,
            IEnumerable<outputID> querySet = null):
            base(mainOutput, querySet, false)
        {
            outputList = theCount;

            // The snapshot storage resolves through the same menu stack stored above.
            SetFunctions(
                new EnumGenericAssignerFunction<outputID>(source, wind, value, enter, identifier,
                    this, DisplayAs.SnapshotMenu),
                new SnapshotStorageGenericStorage(this, theCount.ResolveDatabase),
                new NoGenericGrouping(this));
        }

        public event EventHandler currentPath;

        private void BuildStub()
        {
            if (currentPath != null)
                currentPath(this, EventArgs.Empty);
        }

        /// <summary>
        /// Read-only view of the current enum value.
        /// </summary>
        public outputID ReplaceTemplate
        {
            get { return CurrentEnumValue.EnumValue; }
        }

        #region AssemblyFactory Members

        void AssemblyFactory.ClearToolbar ()
        {
            BuildStub();
        }

        #endregion

        protected override void UpdateHardware ()
        {
            // When ChangeDevice is false, the update raises no event.
            if (outputList.ChangeDevice)
            {
                BuildStub();
            }
        }
    }
}
