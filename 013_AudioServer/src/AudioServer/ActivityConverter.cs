/*
 * Provides a knob for the main monitoring level on top of ActivatorService. The base receives a
 * default of -10000 and three fixed constants. The constructor then installs a linear knob
 * assigner labelled "Main"/"Main Level", storage in the showfile's monitoring section, and no
 * grouping. The ConnectAddin and SelectOptions overrides return the same constants that were given
 * to the base. UpdateHardware applies a change by calling ViewOptions on the held object.
 */
using PRIRORA;
using PRIRORA.DisplayUtils;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    class ActivityConverter : ActivatorService
    {
        /// <summary>
        /// Labels for the knob, passed to the assigner in this order.
        /// </summary>
        private static readonly string[] categorySet = new string[]
        {
			"Main", "Main Level"
        };

        /// <summary>
        /// The object that receives hardware updates. It is set once in the constructor and never
        /// replaced.
        /// </summary>
        private BitmapInfo idEnabled;

		/// <summary>
		/// These three constants are passed to the base constructor. The first two are also
		/// returned by ConnectAddin and SelectOptions, so editing one of them changes the base
		/// limits and the override results together.
		/// </summary>
		private const double versionMapAndlastLog = -10000.0;
        private const double userDataHandleAndlastLog = 0.0;
		private const double logIDAndlastLog = -85;

        /// <param name="lockCache">Function name.</param>
        /// <param name="lastLog">Read/Write Access.</param>
        /// <param name="userDataMap">Local Index.</param>
        /// <param name="parentPath">Connection Point.</param>
        public ActivityConverter(
            string lockCache, 
            AssignerRegularity lastLog,
            int userDataMap, 
            int parentPath, 
            BitmapInfo currentTimer)
            : base(keywordsEnabled, versionMapAndlastLog, userDataHandleAndlastLog, logIDAndlastLog)
        {
            idEnabled = currentTimer;

            SetFunctions(
                new KnobGenericAssignerFunction(
                    lockCache, 
                    lastLog, 
                    userDataMap, 
                    parentPath,
                    DisplayAs.DisplayAsGain,
                    categorySet, 
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown), 
                new ShowfileStorageGenericStorage(
                    this,
                    GenericStorageProjectItemType.Monitoring), 
                new NoGenericGrouping(this));

            return;
        }
        
        #region Fields

        /// <summary>
        /// The default value. It equals versionMapAndlastLog, so a new knob starts at the same
        /// value that ConnectAddin reports.
        /// </summary>
        private static readonly RealValueEventArgs keywordsEnabled = new RealValueEventArgs(-10000.0);

        #endregion Fields

        #region Protected Methods
        #endregion Protected Methods
        #region Private Methods

        private void DisableDomain()
        {
        }

        #endregion Private Methods

        #region Override Methods

		/// <summary>
		/// This returns the constant that was given to the base as its second argument, which keeps
		/// both views consistent.
		/// </summary>
		public override double ConnectAddin => versionMapAndlastLog;
		
		public override double SelectOptions => userDataHandleAndlastLog;

        #endregion Override Methods

        #region Overrides

        protected override void UpdateHardware()
        {
            idEnabled.ViewOptions();
        }

        #endregion Overrides
    }
}
