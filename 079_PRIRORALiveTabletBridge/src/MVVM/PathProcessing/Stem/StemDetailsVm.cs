using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Stem
{
    /// <summary>
    /// View model class for the data of a single stem
    /// </summary>
    public class StemDetailsVm : ContainerViewModel, ILoadsInAssignerScope
    {
        #region StemDetailsVm

        #region Properties

        /// <summary>
        /// Gets the route in assigner control view model.
        /// </summary>
        /// <value>
        /// The route in.
        /// </value>
        public LedSwitchAssignerControlViewModel RouteIn { get; private set; }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public LabelDisplayViewModel Name { get; private set; }
        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        public LedAssignerControlViewModel Format { get; private set; }
        /// <summary>
        /// Gets the type of the function
        /// </summary>
        /// <value>
        /// The type of the function
        /// </value>
        public LabelDisplayViewModel FuncType { get; private set; }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public EffectiveRealAssignerControlViewModel Value { get; private set; }
        /// <summary>
        /// Value display
        /// </summary>
        public LabelDisplayViewModel ValueDisplay { get; private set; }
        /// <summary>
        /// Gets or sets the number.  
        /// This is used as the index of the assigner scope.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        public int Number { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StemDetailsVm"/> class.
        /// </summary>
        public StemDetailsVm()
        {
            // All fields are created once and registered as children, so LoadInScope only binds
            // names to them.
            AddChildren(
                RouteIn = new LedSwitchAssignerControlViewModel(),
                Name = new LabelDisplayViewModel(),
                Format = new LedAssignerControlViewModel(),
                FuncType = new LabelDisplayViewModel(), 
                Value = new EffectiveRealAssignerControlViewModel(),
                ValueDisplay = new LabelDisplayViewModel()
                );
        }

        /// <inheritdoc />
        /// <summary>
        /// Builds the assigner controls in the specified scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Extend returns a new scope, so setting Index below leaves the caller's scope
            // unchanged for sibling stems.
            var scope = assignerScope.Extend("StemDetail.");

            // Number must be set before loading, since each stem's controls are told apart only by
            // this index.
            scope.Index = Number;

            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {RouteIn, "RouteIn"},
                {Name, "Name"},
                {Format, "Formatted"},
                {FuncType, "FuncType"},
                {Value, "Value"},
                {ValueDisplay, "ValueDisplay"}
            });
        }

        /// <summary>
        /// Toggles the route in.
        /// </summary>
        public void ToggleRouteIn()
        {
            // Toggling goes through the press command so the console decides the resulting state.
            RouteIn.ActualPressCommand.Execute(null);
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            ((RealAssignerControlViewModel)Value).Value.SetInputValueCommand.Execute(0.0);
        }
        #endregion
    }
}
