/*
 * Provides an enumerated setting that selects the monitor section's PFL source, with MainPFL as
 * its starting value. The constructor installs an assigner that shows the choices as a pattern
 * menu labelled "MPFL"/"Main PFL". It also adds storage among the console showfile values and no
 * grouping, so linked functions do not follow this setting. When the base calls UpdateHardware,
 * the held object is asked to rebuild its menu item, and nothing is traced.
 */
using PRIRORA;
using PRIRORA.DisplayUtils;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using static PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    class VectorInvoker : EnumGenericFunction<MonitorSectionPFLSource>
    {
        #region Private Fields

        /// <summary>
        /// Labels for the menu, handed to the assigner.
        /// </summary>
        private static readonly string[] categorySet = { "MPFL", "Main PFL" };

        /// <summary>
        /// The object whose RebuildMenuItem is called on each hardware update. It is set once in
        /// the constructor.
        /// </summary>
        private readonly BitmapQueue idEnabled;
        #endregion Private Fields

        #region Private Methods

        #endregion Private Methods
        #region Public Constructors

        /// <param name="lockCache">Function name.</param>
        /// <param name="lastLog">Read/Write Access.</param>
        /// <param name="userDataMap">Local Index.</param>
        /// <param name="parentPath">Connection Point.</param>
        public VectorInvoker(string lockCache, AssignerRegularity lastLog, int userDataMap, int parentPath,
                             BitmapQueue currentTimer)
            : base(handlerToken, null, false)
        {
            idEnabled = currentTimer;

            SetFunctions(
                new EnumGenericAssignerFunction<MonitorSectionPFLSource>(
                    lockCache,
                    lastLog,
                    userDataMap,
                    parentPath,
                    categorySet,
                    this,
                    DisplayAs.PatternMenu),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ConsoleShowfileValues),
                new NoGenericGrouping(this));

            return;
        }
        #endregion Public Constructors

        #region Fields
        /// <summary>
        /// The shared default passed to the base constructor. As a static field it is initialised
        /// before the constructor runs, even though it is declared after it.
        /// </summary>
        private static readonly EnumValueEventArgs<MonitorSectionPFLSource> handlerToken = new EnumValueEventArgs<MonitorSectionPFLSource>(MonitorSectionPFLSource.MainPFL);
        #endregion Fields

        #region Override Methods
        #endregion Override Methods

        #region Overrides

        protected override void UpdateHardware()
        {
            idEnabled.RebuildMenuItem();
        }

        #endregion Overrides
    }
}
