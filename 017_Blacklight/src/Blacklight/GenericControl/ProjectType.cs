/*
 * Controller for a secondary blacklight port. It adds only the functions that AddinStream creates,
 * then signals that control initialisation is complete.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.SolraLor.GenericControl;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// This class configures and handles interactions with the SecondaryBlacklightPortDriver.
    /// </summary>
    internal class ProjectType : AddinStream
    {
        public ProjectType(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        {
        }

        public override void InitControl()
        {
            base.InitControl();

            // Runs after the base functions exist, the same order NetworkSite uses.
            SplitDockingPaneAndPublishAssistant.HandleInitControlComplete();
        }
    }
}
