/*
 * Builds the header for one effects rack, which holds a rack-number label and a rack-name display.
 * Load binds both to controls through a scope that it creates itself.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects
{
    public class FxRackHeaderViewModel : ContainerViewModel
    {
        public FxRackHeaderViewModel()
        {
            AddChildren(
                RackNumber = new LabelDisplayViewModel(),
                RackName = new ValueDisplayStringViewModel());
        }

        public LabelDisplayViewModel RackNumber { get; private set; }

        public ValueDisplayStringViewModel RackName { get; private set; }

        public void Load(AssignerRegularity rackRegularity, int rackNumber)
        {
            // The scope is built on each call from the arguments, so rackNumber 3 yields the
            // prefix "FXRack3.". The using block disposes the scope as soon as both controls are
            // built.
            using (var rackScope = new AssignerScope { Regularity = rackRegularity, Regular = 1, NamePrefix = string.Format("FXRack{0}.", rackNumber) })
            {
                rackScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { RackName, "RackName" },
                        { RackNumber, "RackNumber" },
                    });
            }
        }
    }
}
