/*
 * Defines a front-panel enum function that holds a QueryMode. It is shown as a dual-state control
 * with the legends "Mode" and "Query Mode" and kept as a user preference in showfile storage. When
 * UpdateHardware runs, it calls Unquery on the QueryManager singleton. It then applies the current
 * mode to the stored path type and to the path type that ToDry derives from it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    #region ActivityLoaderOutlineAttribute

    internal class ActivityLoaderOutlineAttribute : EnumGenericFunction<QueryMode>
    {
        #region Fields

        private AssignerRegularity m_PathType;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// abbreviation, regularity, regular and pathOrder only identify the assigner function,
        /// while pathType is kept apart and read only by UpdateHardware.
        /// </summary>
        public ActivityLoaderOutlineAttribute(string abbreviation, AssignerRegularity regularity, int regular, int pathOrder, EnumValueEventArgs<QueryMode> valueOnLoad, AssignerRegularity pathType)
            : base(valueOnLoad, null, false)
        {
            PathType = pathType;

            SetFunctions(
                new EnumGenericAssignerFunction<QueryMode>(abbreviation, regularity, regular, pathOrder,
                                                           new[] { "Mode", "Query Mode" }, this, DisplayAs.DualState),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.UserPreference),
                new NoGenericGrouping(this));
        }
        public AssignerRegularity PathType
        {
            get { return m_PathType; }
            private set { m_PathType = value; }
        }

        #endregion // Constructor
        protected override void UpdateHardware()
        {
            // The derived path type is worked out first so that both SetQueryMode calls below
            // receive the same current enum value.
            AssignerRegularity analyser2PathType = m_PathType.ToDry();
            // Unquery is called before either mode is set, and the stored path type is set before
            // the derived one.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(m_PathType, this.CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(analyser2PathType, this.CurrentEnumValue.EnumValue);
        }
    }

    #endregion // ActivityLoaderOutlineAttribute
}
