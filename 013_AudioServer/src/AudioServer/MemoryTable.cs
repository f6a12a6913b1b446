using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Text function holding the name of a group.
    /// </summary>
    class MemoryTable : TextGenericFunction
    {
        /// <summary>
        /// Limit used only for the compacted name; the full name in ViewDeployment is not
        /// shortened.
        /// </summary>
        private const int MAX_GROUP_NAME_LENGTH = 12; 
        
        readonly string initialViewName;
        private readonly int groupNumber;

        public MemoryTable(int groupNumber, FunctionId functionId, string initialViewName, string[] labels)
            : base(new TextValueEventArgs(initialViewName), true)
        {
            // A null initial name would make TestOptions throw on Equals, so it is asserted here.
            PriroraAssert.Assert(initialViewName != null, "initialValue is null.");
            SetFunctions(new TextGenericAssignerFunction(functionId, labels, this),
                        new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                        new NoGenericGrouping(this));

            this.groupNumber = groupNumber;
            this.initialViewName = initialViewName;
        }

        /// <summary>
        /// Gets the numeric id of the group.
        /// </summary>
        public int GroupNumber { get { return groupNumber; } }

        /// <summary>
        /// Gets the groupname string TxtValue of the CurrentTextValue.
        /// </summary>
        public string ViewDeployment { get { return CurrentTextValue.TxtValue; } }

        /// <summary>
        /// Gets the shortened groupname string of the CurrentTextValue.
        /// </summary>
        public string ConnectDatabase { get { return ViewDeployment.Compact(CompactMode.RemoveVowels, MAX_GROUP_NAME_LENGTH); } }

        /// <summary>
        /// Checks if the group name is set to the initial default or not.
        /// </summary>
        public bool TestOptions { get { return CurrentTextValue.TxtValue.Equals(initialViewName); } }

        #region Events
        /// <summary>
        /// Triggeres if the group name has changed and been sent out to all displays.
        /// </summary>
        public event EventHandler<TextValueEventArgs> activePath;
        #endregion


        #region Update Hardware
        /// <summary>
        /// Raised on every hardware update, even when the name text has not changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            /* Send the updated group names to all interested parties */
            OnGroupNameChanged();
        }

        private void OnGroupNameChanged()
        {
            if (activePath != null)
            {
                activePath(this, CurrentTextValue);
            }
        }
        #endregion
    }
}
