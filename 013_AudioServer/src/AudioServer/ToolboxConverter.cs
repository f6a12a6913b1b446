/*
 * Defines a real-valued function that passes a default of -18 and the bounds -48 and 0 to its base
 * class. It is wired to a gain-style knob assigner, snapshot storage in the database's
 * AutoSection, and master/slave grouping. Hardware updates are handled by publishing the database
 * configuration.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ToolboxConverter : RealGenericFunction
    {
        private readonly DatabaseResolver database;
        private static readonly string[] displayNames = new[] { "Lvl", "Align Level", "Alignment Level" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-18d);

        public ToolboxConverter(string nameToken, AssignerRegularity reasonCount, int syncObjectLength,
            int activeKeywords, DatabaseResolver activeNames) : base(defaultValue, -48, 0) 
        {
            database = activeNames;

            // The database field must be set before this call, because the snapshot storage reads
            // its AutoSection.
            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount,
                syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, displayNames, this, false),
                new SnapshotStorageGenericStorage(this, database.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Any hardware update is delegated to the database by publishing its configuration.
        /// </summary>
        protected override void UpdateHardware()
        {
            database.PublishConfig();
        }
    }
}
