/*
 * Wraps a single DeNoiserAttack setting as an enum-valued function that every instance starts from
 * the shared Dynamic value. The constructor registers three helpers on it: an assigner front end,
 * snapshot storage tied to the given pane's AutoSection, and master/slave grouping. When the value
 * reaches hardware, the change is traced and the stored pane's DeleteGroup is called.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Specialisations;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class RegistryHelper : EnumGenericFunction<DeNoiserAttack>
    {
        /// <summary>
        /// Static, so all instances pass this same DeNoiserAttack.Dynamic value to the base
        /// constructor.
        /// </summary>
        private static readonly EnumValueEventArgs<DeNoiserAttack> optionsToken = new EnumValueEventArgs<DeNoiserAttack>(DeNoiserAttack.Dynamic);

        /// <summary>
        /// Pane kept from the constructor so that UpdateHardware can call DeleteGroup on it; the
        /// constructor also reads its AutoSection for snapshot storage.
        /// </summary>
        private DockingPane versionMap;

        public RegistryHelper(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, DockingPane activeNames)
            : base(optionsToken)
        {
            versionMap = activeNames;

            SetFunctions(
                          new EnumGenericAssignerFunction<DeNoiserAttack>(nameToken, syncObjectLength, reasonCount, activeKeywords, StandardLegends.DynAttackLegends, this, DisplayAs.NumberUnitless100Encoder),
                          new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                          new LinkToMasterSlaveGenericGrouping(this)
                         );
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            // Logs the enum value that is about to take effect, at Verbose level only.
            DockingPane.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DeNoiserAttackFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);

            versionMap.DeleteGroup(); // Must close the dynamics module for the change to have any effect
        }
    }
}
