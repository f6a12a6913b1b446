using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
    /// <summary>
    /// An <see cref="OutputActionHost"/> for event actions that are not routable
    /// </summary>
    internal class ConditionInfoConditionSet : OutputActionHost
    {
        #region ctor

        /// <summary>
        /// Default ctor
        /// </summary>
        public ConditionInfoConditionSet()
        {
        }

        #endregion

        /// <summary>
        /// This host is never routed, so no routing step should pick it.
        /// </summary>
        public override bool IsRoutable => false;

        /// <summary>
        /// Returns true if the settings are event output settings
        /// </summary>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // Other output settings are refused; a null argument also yields false.
            return actionSettings is EventOutputActionEventArgs;
        }

        /// <summary>
        /// This host has no selrifen
        /// </summary>
        internal override ITriggerSelriFen FormatVector
        {
            // Null because this host has no selrifen; callers must allow for that.
            get { return null; }
        }

        /// <summary>
        /// Does not apply anything to the output
        /// </summary>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }
    }
}
