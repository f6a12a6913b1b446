/*
 * An enumeration function over QueryMode, stored in the processor configuration, that applies the
 * selected mode to a path type and to the dry counterpart of that path type. On a hardware update
 * it first clears any active query on the QueryManager singleton, then sets the same mode for both
 * path types in turn.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.GenericFunctionLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Sends mode change commands to the query manager as requested by assigners.
    /// </summary>
    internal class QueryModeFunction : EnumGenericFunction<QueryMode>
    {
        private AssignerRegularity _pathType;

        public QueryModeFunction(string name, AssignerRegularity regularity, int regular, int index, EnumValueEventArgs<QueryMode> initialValue, AssignerRegularity pathType)
            : base(initialValue, null, false)
        {
            // PathType is fixed at construction, and the private setter keeps callers from
            // changing it.
            PathType = pathType;
            SetFunctions(new EnumGenericAssignerFunction<QueryMode>(name, regularity, regular, index, FieldLegends, this, DisplayAs.Enumeration),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProcessorConfig), new NoGenericGrouping(this));
        }

        private static readonly string[] FieldLegends = new[] { "Mode", "Query Mode" };

        public AssignerRegularity PathType
        {
            get { return _pathType; }
            private set
            {
                _pathType = value;
            }
        }

        protected override void UpdateHardware()
        {
            // ToDry gives the dry variant of PathType, which receives the same mode below so the
            // two path types stay in step.
            var dryPath = AssignerRegularityHelper.ToDry(PathType);

            Singleton<QueryManager>.Instance.Unquery();

            Singleton<QueryManager>.Instance.SetQueryMode(this.PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(dryPath, CurrentEnumValue.EnumValue);

        }
    }
}
