using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// Holds a control-function assignment pair,
    /// where the control is assigned to the function and
    /// newly assigned to the specified original function.
    /// </summary>
    public class StraightThroughFunctionControlPair {
        /// <summary>
        /// The control is created here and owned by this pair; its id either comes from the caller
        /// or is derived from the function id.
        /// </summary>
        private readonly EventAssignerControl control;
        private readonly AssignerFunction function;

        /// <summary>
        /// Specifies the control-function assignment pair,
        /// where the control is assigned to the target function.
        /// </summary>
        /// <param name="functionId">The id of the function to be assigned to.</param>
        /// <param name="controlId">The id of the control to be assigned.</param>
        /// <param name="overrideColour">Specify if the LED colour of the control should be overridden.</param>
        /// <param name="overrideLegends">Specify if the legends of the control should be overridden.</param>
        /// <param name="preserveBlankLegends">Specify if blank legends available on the control should be preserved. False to replace blank legends with the function name.</param>
        public StraightThroughFunctionControlPair(FunctionId functionId, ControlId controlId, LedColourType? overrideColour = null, string[] overrideLegends = null, bool preserveBlankLegends = true) {
            // The control must exist before the function, because the function is built around it
            // and passes its input straight through.
            control = new EventAssignerControl(controlId);
            function = new StraightThroughFunction(functionId, control, overrideColour, overrideLegends, preserveBlankLegends);
        }

        /// <summary>
        /// Specifies the control-function assignment pair,
        /// where the control is assigned to the target function.
        /// 
        /// Control ID is generated based on the function's ID.
        /// </summary>
        /// <param name="functionId">The id of the function to be assigned to.</param>
        /// <param name="originalFunctionId">The id of the original function the control was assigned to.</param>
        /// <param name="originalFunctionLocation">The location of the original function the control was assigned to.</param>
        /// <param name="overrideColour">Specify if the LED colour of the control should be overridden.</param>
        /// <param name="overrideLegends">Specify if the legends of the control should be overridden.</param>
        /// <param name="preserveBlankLegends">Specify if blank legends available on the control should be preserved. False to replace blank legends with the function name.</param>
        public StraightThroughFunctionControlPair(FunctionId functionId, FunctionId originalFunctionId, AssignerFunctionLocation originalFunctionLocation = AssignerFunctionLocation.Here, LedColourType? overrideColour = null, string[] overrideLegends = null, bool preserveBlankLegends = true)
                                                                                                                                                                                            : this(functionId, new ControlId($"{functionId.Name}_control", functionId.Regularity, functionId.Regular, functionId.Index), overrideColour, overrideLegends, preserveBlankLegends) {
            // Runs after the chained constructor, so control and function already exist when the
            // control is assigned to the original function.
            AssignToFunction(originalFunctionId, originalFunctionLocation);
        }

        /// <summary>
        /// Specifies the control-function assignment pair,
        /// where the control is assigned to the target function.
        /// 
        /// Control ID is generated based on the function's ID.
        /// </summary>
        /// <param name="functionId">The id of the function to be assigned to.</param>
        /// <param name="originalFunctionId">The id of the original function the control was assigned to.</param>
        /// <param name="overrideColour">Specify if the LED colour of the control should be overridden.</param>
        /// <param name="overrideLegends">Specify if the legends of the control should be overridden.</param>
        /// <param name="preserveBlankLegends">Specify if blank legends available on the control should be preserved. False to replace blank legends with the function name.</param>
        public StraightThroughFunctionControlPair(FunctionId functionId, NetworkFunctionId originalFunctionId, LedColourType? overrideColour = null, string[] overrideLegends = null, bool preserveBlankLegends = true)
                                                                                                                                                                                            : this(functionId, (FunctionId) originalFunctionId, originalFunctionId.Location, overrideColour, overrideLegends, preserveBlankLegends) {
        }

        /// <summary>
        /// Both ids come from the objects built in the constructor, so they stay fixed for the life
        /// of the pair.
        /// </summary>
        public FunctionId FunctionId { get { return function.Id; } }

        public ControlId ControlId { get { return control.Id; } }

        /// <summary>
        /// Reassigns this pair's control through the shared assigner; the location defaults to
        /// Cell, as in the constructors.
        /// </summary>
        public void AssignToFunction(FunctionId functionId, AssignerFunctionLocation functionLocation = AssignerFunctionLocation.Here) {
            Assigner.TheAssigner.AssignById(control, new NetworkFunctionId(functionId, location: functionLocation));
        }
    }
}
