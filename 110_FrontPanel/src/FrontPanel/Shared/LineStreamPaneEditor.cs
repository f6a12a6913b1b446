/*
 * An enum function over QueryMode, shown as a multi-state button under "Mode"/"Query Mode" and
 * kept in showfile storage without grouping. Each hardware update clears the current query and
 * then applies the selected mode to two regularities: wrapperToken and the value ToDry returns for
 * it.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class LineStreamPaneEditor : EnumGenericFunction<QueryMode>
    {
        #region Private Fields
        private AssignerRegularity _type;
        #endregion

        #region Public Constructors

        public LineStreamPaneEditor(string senderName, AssignerRegularity engineType, int regular, int preferences, EnumValueEventArgs<QueryMode> defaultTextValue, AssignerRegularity wrapperToken)
            : base(defaultTextValue)
        {
            // PathType comes from wrapperToken, not engineType, so the mode can target a
            // regularity other than the one the function is assigned under.
            PathType = wrapperToken;

            SetFunctions(new EnumGenericAssignerFunction<QueryMode>(senderName, engineType, regular, preferences, new string[] { "Mode", "Query Mode" }, this, DisplayAs.MultiStateButton),
            		new ShowfileStorageGenericStorage(this),
            		new NoGenericGrouping(this));
        }
        #endregion

        #region Public Properties

        public AssignerRegularity PathType
        {
            get { return _type; }
            private set { _type = value; }
        }

        #endregion

        protected override void UpdateHardware()
        {
            AssignerRegularity definite = _type.ToDry();
            // Unquery runs before both SetQueryMode calls, so the mode changes with no query left
            // active.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(definite, CurrentEnumValue.EnumValue);
        }
    }
}
