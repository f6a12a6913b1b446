using PRIRORA.Blacklight.GenericControl.Functions;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Provides Clock State that is supplied to it, from
    /// the BlacklightPort Driver that feeds it.
    /// </summary>
    internal class ProcessInfo : TemplateToken
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="blacklightPortDriver">
        /// The BlacklightPort Driver.
        /// Must  be of type SecondaryBlacklightPortDriver.
        /// </param>
        public ProcessInfo(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        { }

        #endregion

        #region Controller Overrides

        /// <summary>
        /// A secondary port publishes only the base functions and then tells its driver that init
        /// is complete.
        /// </summary>
        public override void InitControl()
        {
            base.InitControl();
            
            SelectQueueAndPublishLine.HandleInitControlComplete();
        }

        #endregion // Controller Overrides
    }
}
