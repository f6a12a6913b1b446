/*
 * Holds the show mode for one path regularity, saved in the showfile as a Misc item, and applies
 * each change through QueryManager. QueryModeSetup builds one per regularity and drives it from
 * SetAllPathsShowMode. VcaQueryModeFunction mirrors its assigner to enable or disable its own
 * input.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Query
{
    public class ShowModeEnumGenericFunction : EnumGenericFunction<ShowMode>
    {
        private AssignerRegularity childWindowAndreasonCount;

        public ShowModeEnumGenericFunction(string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            EnumValueEventArgs<ShowMode> initValue,
            AssignerRegularity pathType)
            : base(initValue, null, false)
        {
            // PathType is the path being controlled, apart from regularity, which only places the
            // assigner function; QueryModeSetup passes PerConsole there.
            PathType = pathType;
            SetFunctions(new EnumGenericAssignerFunction<ShowMode>(name, regularity, regular, index, 
                                                                   new []{"Mode", "Show Mode"}, 
                                                                   this, DisplayAs.DisplayAsEnum),
                            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));
        }

        public AssignerRegularity PathType
        {
            get { return childWindowAndreasonCount; }
            private set { childWindowAndreasonCount = value; }
        }

        /// <summary>
        /// Any active query is cleared first, then the current show mode is set on PathType.
        /// </summary>
        protected override void UpdateHardware()
        {
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetShowMode(PathType, CurrentEnumValue.EnumValue);

            // ensure the dry path is also changed if there are dry paths
            if (Options.Options.HasDryPaths)
            {
                var stemAssignerRegularity = PathType;
                var aux = stemAssignerRegularity.ToDry();
                Singleton<QueryManager>.Instance.SetShowMode(aux, CurrentEnumValue.EnumValue);
            }
        }
    }
}
