/*
 * Groups an effects display, an assignment control, an integer assigner control, a routing view
 * model and an auto-routing object as children of one container. It keeps the auto-routing leg
 * number equal to the integer control's value. When loaded into an assigner scope, it loads the
 * auto-routing object and builds controls for three of the children.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.Routing;
using PRIRORA.ViewModel;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Assigner;

namespace PRIRORA.Effects.ViewModels.Broadcast
{
    public class EffectsRackSlotRoutingViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public EffectsRackSlotRoutingViewModel()
        {
            // The children are created inside the argument list, so every property is set before
            // the subscription and the first sync below use them.
            AddChildren(RackSlotContent = new FxDisplayViewModel(),
                        RackSlot = new AssignmentViewModel(),
                        SlaveRegular = new IntAssignerControlViewModel(-1),
                        Routing = new SingleSubjectRoutingViewModel(),
                        AutoRouting = new EffectsAutoRouting());

            SlaveRegular.IntValueChanged += ReplaceSelectionAndAddCommand;

            // Copies the starting value once, so LegNumber matches before any change event fires.
            RemoveTreeNodeAndAddCommand();
        }


        // -----------------------------------Routing viewmodels------------------------------------------------------
        public FxDisplayViewModel RackSlotContent { get; private set; }
        public AssignmentViewModel RackSlot { get; private set; }
        public IntAssignerControlViewModel SlaveRegular { get; private set; }
        public SingleSubjectRoutingViewModel Routing { get; private set; }
        public EffectsAutoRouting AutoRouting { get; private set; }

        private void ReplaceSelectionAndAddCommand(object sender, EventArgs e)
        {
            RemoveTreeNodeAndAddCommand();
        }

        private void RemoveTreeNodeAndAddCommand()
        {
            AutoRouting.LegNumber = SlaveRegular.IntValue;
        }

        //--------------------------------Loads In Scope---------------------------------------------------------
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Load(AutoRouting);
            // Routing is not in this map, so no assigner control is built for it here.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, String>
            {
                {RackSlotContent, "EffetcsRackSlotRouting.RackSlotContent"},
                {RackSlot, "EffetcsRackSlotRouting.RackSlot"},
                {SlaveRegular, "EffetcsRackSlotRouting.SlaveRegular"},
            });
        }
    }
}
