/*
 * Function block that shows a list of integers as rich text and ignores anything sent to it as
 * input. Its identity comes from the regularity it is built with. RebuildTreeNode replaces the
 * displayed list.
 */
namespace PRIRORA.IODevice.GenericControl
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    #endregion

    internal class ToolbarSerializerDirectoryManager : AssignerFunction
    {
        #region  Fields  --------------------------------------------------------------------------
        /// <summary>
        /// A single empty list shared by all instances as their initial value.
        /// </summary>
        private static readonly IntListValueEventArgs windowDisposed = new(new List<int>());

        #endregion 

        #region Methods

        /// <summary>
        /// Names the function after the regularity's string form but registers it under DevicePath,
        /// with both numeric parts set to zero.
        /// </summary>
        private static FunctionId InsertStream(AssignerRegularity captionID) => new(captionID.ToString(), AssignerRegularity.DevicePath, 0, 0);

        #endregion 

        #region AssignerFunction Members

        protected override void Input(ValueEventArgs e)
        {
        }

        #endregion 

        #region  Constructors  -------------------------------------------------------------------
        public ToolbarSerializerDirectoryManager(AssignerRegularity captionID)
            : base(InsertStream(captionID), DisplayAs.RichTextDisplay, windowDisposed,
                   InputValidity.FlexibleNumberOfComponents| InputValidity.Value, OutputValidity.Value, DisplayUnits.non_printable, LedColourType.None, true)
        {
        }

        #endregion 

        /// <summary>
        /// Copies the sequence into a new list before sending it, so later changes to the caller's
        /// source are not reflected.
        /// </summary>
        public void RebuildTreeNode(IEnumerable<int> captionID) => SendToDisplays(new IntListValueEventArgs(captionID.ToList<int>()));
    }
}
