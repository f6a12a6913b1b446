using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Integer hash set function for storing and setting the tags on the source for this PathLive block.
    /// </summary>
    /// <seealso cref="IntHashSetGenericFunction" />
    internal class BookmarkSerializer : IntHashSetGenericFunction
    {
        private readonly PluginProvider owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkSerializer"/> class.
        /// </summary>
        /// <param name="functionId">The block ID for this function.</param>
        /// <param name="assignerGroup">The assigner group to add this function to.</param>
        /// <param name="xPosition">The x position for the assigner for this function.</param>
        /// <param name="yPosition">The y position for the assigner for this function.</param>
        /// <param name="owner">The PathLive block that owns this function.</param>
        public BookmarkSerializer(string functionId, AssignerRegularity assignerGroup, int xPosition, int yPosition, PluginProvider owner) : base(defaultValue)
        {
            // The owner must be set before SetFunctions, because the storage takes owner.AddAspect
            // from it.
            this.owner = owner;

            SetFunctions(new IntHashSetGenericAssignerFunction(functionId, assignerGroup, xPosition, yPosition, assignerNames, this), new SnapshotStorageGenericStorage(this, owner.AddAspect), new NoGenericGrouping(this));
        }

        #region Fields

        private static readonly string[] assignerNames =
        {
            "Tags",
            "Path Live Source Tags"
        };

        /// <summary>
        /// Shared static default; every instance starts from this one set object.
        /// </summary>
        private static readonly IntHashSetValueEventArgs defaultValue = new IntHashSetValueEventArgs(new HashSet<int>());

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current <see cref="HashSet{T}" /> value.
        /// </summary>
        public HashSet<int> DeleteComponent
        {
            get
            {
                // Assumes the current value is always an IntHashSetValueEventArgs; any other type
                // gives a null reference here.
                return (CurrentValue as IntHashSetValueEventArgs).IntHashSetValue;
            }
        }

        #endregion

        #region Virtual and Abstract Functions

        /// <summary>
        /// Resends value to hardware, doesn't signal value change.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Hardware refresh is handed to the owning block rather than changing anything here.
            owner.InsertComponent();
        }

        #endregion
    }
}
