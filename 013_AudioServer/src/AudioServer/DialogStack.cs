/*
 * A real-valued knob function shown as a level, with offset snapshot storage in the site's auto
 * section and offset-relative master/slave grouping. When the value has to reach hardware, the
 * work is handed to the owning deployment site rather than done here.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    internal class DialogStack : RealGenericFunction
    {
        private readonly DeploymentSite owner;

        public DialogStack(string name, AssignerRegularity regularity, int firstIndex, int secondIndex, RealValueEventArgs initialValue, DeploymentSite site)

            : base(initialValue, -10000, 10, -85)
        {
            SetFunctions(  new KnobGenericAssignerFunction ( name , regularity , firstIndex , secondIndex , DisplayAs.DisplayAsReal , StandardLegends.LevelLegends , this )
                         , new OffsetRealSnapshotStorageGenericStorage ( this , site.AutoSection )
                         , new OffsetRelativeMasterSlaveGenericGrouping ( this ) ) ;

            owner = site;
        }

        /// <summary>
        /// Hardware output is delegated entirely to the owning site, which `owner` holds from
        /// construction onward.
        /// </summary>
        protected override void UpdateHardware()
        {
            owner.ReduceForm();
        }
    }
}
