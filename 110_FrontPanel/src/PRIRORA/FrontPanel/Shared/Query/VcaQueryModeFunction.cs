/*
 * Provides a per-console VCA query-mode switch, stored in the showfile, whose input follows a
 * path's show-mode function. The constructor assigns a mirror control to that function's assigner
 * id and listens to the mirror's DisplayChanged. OnShowModeChanged then makes the switch's input
 * invalid while the show mode is Routes and valid for any other mode.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Query
{
    public class VcaQueryModeFunction : BoolGenericFunction
    {
        public VcaQueryModeFunction(string name, AssignerRegularity regularity, int regular, int index, ShowModeEnumGenericFunction showModeEnumGenericFunction)
            : base(initValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index,
                                                           new []{"VQMD", "VcaQry", "Vca Query Mode"}, 
                                                           this),
                            new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                            new NoGenericGrouping(this));

            var mirror = new EventAssignerControl(name + ".ShowModeCtrl", regularity, regular, index);
            mirror.DisplayChanged += OnShowModeChanged;

            Assigner.TheAssigner.AssignById(mirror, showModeEnumGenericFunction.GenericAssignerFunction.Id);
        }

        /// <summary>
        /// Static, so it is initialized before the constructor's base call reads it, even though it
        /// is declared after the constructor.
        /// </summary>
        private static readonly BoolValueEventArgs initValue = BoolValueEventArgs.False;

        /// <summary>
        /// Events that carry no ShowMode value are ignored and leave the input validity as it was.
        /// </summary>
        private void OnShowModeChanged(object sender, ValueEventArgs e)
        {
            var eaArgs = e as EnumValueEventArgs<ShowMode>;
            if (eaArgs != null)
            {
                if (eaArgs.EnumValue == ShowMode.Routes)
                {
                    GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
                }
                else
                {
                    GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                }
            }
        }

        /// <summary>
        /// Changing the switch only clears any active query; its value is not passed to
        /// QueryManager here.
        /// </summary>
        protected override void UpdateHardware()
        {
            Singleton<QueryManager>.Instance.Unquery();
        }
    }

}
