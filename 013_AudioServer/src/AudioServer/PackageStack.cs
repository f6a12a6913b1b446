/*
 * An integer-valued function limited to the PerConsole range and shown on an integer knob labelled
 * by nextUri. It is stored in snapshots through the settings' AutoSection and linked across master
 * and slave grouping. It starts at the range minimum, and each hardware update calls CheckQueue on
 * the MenuSettings given to the constructor.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class PackageStack : IntRealGenericFunction
    {
        private readonly MenuSettings                      rootUserData;
        private static readonly   string[]                 nextUri   = { "Grp", "Group"};
        /// <summary>
        /// This shared initial value equals the lower bound passed to the base, so a new function
        /// starts at PerConsole's minimum.
        /// </summary>
        private static readonly   RealValueEventArgs       windowCount    = new RealValueEventArgs((double)AssignerRegularity.PerConsole.Min());

        public       PackageStack(string                  nameToken,
                                  AssignerRegularity reasonCount, int syncObjectLength,
                                  int        activeKeywords,
                                  MenuSettings activeNames) :
                        base(windowCount,
                             (double)AssignerRegularity.PerConsole.Min(),
                             (double)AssignerRegularity.PerConsole.Max(),
                             double.NaN, double.NaN, false)
        {
            rootUserData = activeNames;

            // This reads rootUserData.AutoSection, so the field must be assigned on the line above
            // first.
            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount,
                                                         syncObjectLength, activeKeywords,
                                                         DisplayAs.DisplayAsInt,
                                                         nextUri,
                                                         this),
                         new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant() { }
        protected override void UpdateHardware() { rootUserData.CheckQueue(); }
    }
}
