/*
 * Holds the query mode for one path regularity and applies each change through the shared
 * QueryManager. The constructor stores the path regularity in PathType. It then wires an enum
 * assigner function shown as a list icon, with showfile storage and no grouping. UpdateHardware
 * clears any active query, then applies the current mode to both PathType and the regularity that
 * ToDry returns for it.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.FrontPanel.Shared.Query;

namespace FrontPanel.Shared
{
    internal class QueueInfoDriveConverter : EnumGenericFunction<QueryMode>
    {
        private AssignerRegularity childWindowAndreasonCount;

        public QueueInfoDriveConverter(string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            EnumValueEventArgs<QueryMode> activeNames,
            AssignerRegularity colorEnabled)
            : base(activeNames, null, false)
        {
            PathType = colorEnabled;
            SetFunctions(new EnumGenericAssignerFunction<QueryMode>(nameToken, reasonCount, syncObjectLength, activeKeywords,
                new[] { "Mode", "Query Mode" }, this, DisplayAs.ListIcon), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        public AssignerRegularity PathType
        {
            get { return childWindowAndreasonCount; }
            private set { childWindowAndreasonCount = value; }
        }

        protected override void UpdateHardware()
        {
            var stemAssignerRegularity = PathType;
            var aux = stemAssignerRegularity.ToDry();

            // Unquery runs before either SetQueryMode call, so the mode is applied with no query
            // active.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, this.CurrentEnumValue.EnumValue);
            // This second call is made without any check of Options.Options.HasDryPaths.
            Singleton<QueryManager>.Instance.SetQueryMode(aux, this.CurrentEnumValue.EnumValue);
        }
    }
}
