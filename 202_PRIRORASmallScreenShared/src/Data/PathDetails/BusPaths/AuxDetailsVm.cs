/*
 * View model for one aux detail entry that groups six child view models. The constructor creates
 * them and registers them as children. LoadInScope later binds each child to an assigner scope
 * that is extended with "AuxDetail." and indexed by Number, so Number should be set before
 * LoadInScope runs. ToggleRouteIn and ResetTo0dBs drive the commands of child controls directly
 * instead of going through the scope.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails.BusPaths
{
    public class AuxDetailsVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public AuxDetailsVm()
        {
            // Each child is assigned to its property inside the AddChildren argument list, so the
            // properties are set and registered in one step.
            AddChildren(RouteIn = new LedSwitchAssignerControlViewModel(),
                        Name = new LabelDisplayViewModel(),
                        Format = new LedAssignerControlViewModel(),
                        FuncType = new LabelDisplayViewModel(),
                        Value = new EffectiveRealAssignerControlViewModel(),
                        ValueDisplay = new LabelDisplayViewModel());
        }
        
        public LedSwitchAssignerControlViewModel RouteIn { get; private set; }
        public LabelDisplayViewModel Name { get; private set; }
        public LedAssignerControlViewModel Format { get; private set; }
        public LabelDisplayViewModel FuncType { get; private set; }

        public EffectiveRealAssignerControlViewModel Value { get; private set; }
        public LabelDisplayViewModel ValueDisplay { get; private set; }

        /// <summary>
        /// Chooses the indexed entry this view model binds to; the shown code reads it only in
        /// LoadInScope.
        /// </summary>
        public int Number { get; set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The extended scope is disposed when the using block ends.
            using (var innerScope = assignerScope.Extend("AuxDetail."))
            {
                // The index is set before BuildAssignerControls so the build runs against this
                // entry's index.
                innerScope.Index = Number;

                // Each child is paired with the name it is bound under within the extended scope.
                innerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    { RouteIn, "RouteIn" },
                    { Name, "Name" },
                    { Format, "Format" },
                    { FuncType, "FuncType" },
                    { Value, "Value" }, 
                    { ValueDisplay, "ValueDisplay" }
                });
            }
        }

        public void ToggleRouteIn()
        {
            RouteIn.ActualPressCommand.Execute(null);
        }

        public void ResetTo0dBs()
        {
            Value.Value.SetInputValueCommand.Execute(0.0);
        }
    }
}
