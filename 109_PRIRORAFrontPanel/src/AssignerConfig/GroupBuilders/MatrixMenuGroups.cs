/*
 * Builds the matrix menu: a console-wide root control group holding lock, matrix selection and
 * navigation child groups plus two helper controls, and a root function group whose children list
 * functions in the same order as those controls. BuildControlGroups and BuildFunctionGroups
 * override GroupBuilder methods, and each builds its whole tree starting from one of the two
 * static root ids. Control group ids here use regular 1, while function group ids use regular 0.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal class MatrixMenuGroups : GroupBuilder
    {
        /// <summary>
        /// Static, so each root id is created once for the type and can be read without an
        /// instance; the control id uses regular 1 like GetControlGroupId, and the function id uses
        /// regular 0 like the child function groups below.
        /// </summary>
        public static ControlGroupId MatrixMenuControlGroupId = new ControlGroupId("MatrixMenuControls", AssignerRegularity.PerConsole, 1, 0);
        public static FunctionGroupId MatrixMenuFunctionGroupId = new FunctionGroupId("MatrixMenuFunctions", AssignerRegularity.PerConsole, 0, 0);

        public MatrixMenuGroups()
        {
        }

        protected override void BuildControlGroups()
        {
            BuildMatrixMenuControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildMatrixMenuFunctionGroups();
        }

        private void BuildMatrixMenuControlGroups()
        {
            // Each child group is attached to the root before its controls are added, so the root
            // holds the same group object that later receives those controls.
            var matrixMenuControlGroup = new ControlGroup(MatrixMenuControlGroupId);

            var matrixLockButtonControlGroup = new ControlGroup(GetControlGroupId("MatrixLockControl"));
            matrixMenuControlGroup.AddControlGroup(matrixLockButtonControlGroup);
            matrixLockButtonControlGroup.AddControl("MatrixLockButton");

            // Six controls in this order: four matrix buttons, then the selected input and output
            // readouts; BuildMatrixMenuFunctionGroups adds six selection functions in the same
            // order.
            var matrixSelectionControlGroup = new ControlGroup(GetControlGroupId("MatrixSelection"));
            matrixMenuControlGroup.AddControlGroup(matrixSelectionControlGroup);
            matrixSelectionControlGroup.AddControl("MatrixSelection.SelectMatrix1");
            matrixSelectionControlGroup.AddControl("MatrixSelection.SelectMatrix2");
            matrixSelectionControlGroup.AddControl("MatrixSelection.SelectMatrix3");
            matrixSelectionControlGroup.AddControl("MatrixSelection.SelectMatrix4");
            matrixSelectionControlGroup.AddControl("MatrixSelection.SelectedInput");
            matrixSelectionControlGroup.AddControl("MatrixSelection.SelectedOutput");

            var matrixNavigationControlGroup = new ControlGroup(GetControlGroupId("MatrixNavigation"));
            matrixMenuControlGroup.AddControlGroup(matrixNavigationControlGroup);
            matrixNavigationControlGroup.AddControl("MatrixNavigation.Up");
            matrixNavigationControlGroup.AddControl("MatrixNavigation.Down");
            matrixNavigationControlGroup.AddControl("MatrixNavigation.Left");
            matrixNavigationControlGroup.AddControl("MatrixNavigation.Right");

            matrixMenuControlGroup.AddControl("MatrixRoutingHelper");
            matrixMenuControlGroup.AddControl("MatrixSelectionChangedHelper");
        }

        /// <summary>
        /// Every menu control group gets PerConsole, regular 1, index 0 and differs only by name,
        /// e.g. "MatrixNavigation" gives ("MatrixNavigation", PerConsole, 1, 0).
        /// </summary>
        private ControlGroupId GetControlGroupId(string controlGroupName)
        {
            return new ControlGroupId(controlGroupName, AssignerRegularity.PerConsole, 1, 0);
        }

        private void BuildMatrixMenuFunctionGroups()
        {
            var matrixFunctionGroup = new FunctionGroup(MatrixMenuFunctionGroupId);

            var matrixLockFunctionGroup
                = new FunctionGroup("MatrixLockFunction", AssignerRegularity.PerConsole, 0, 0);
            // The function root links each child by its Id, unlike the control tree, which adds
            // the child group object itself.
            matrixFunctionGroup.AddFunctionGroup(matrixLockFunctionGroup.Id);
            matrixLockFunctionGroup.AddFunction(GroupSharedFunctions.MatrixLockFunction.Id);

            var matrixSelectionFunctionGroup
                = new FunctionGroup("MatrixSelectionFunctions", AssignerRegularity.PerConsole, 0, 0);
            matrixFunctionGroup.AddFunctionGroup(matrixSelectionFunctionGroup.Id);
            // Each SelectMatrix function is PerMatrix with regular 1 to 4, so SelectMatrix1 lines
            // up with regular 1 and SelectMatrix4 with regular 4.
            matrixSelectionFunctionGroup.AddFunction("SelectMatrix", AssignerRegularity.PerMatrix, 1, 0, AssignerFunctionLocation.ControlSurface);
            matrixSelectionFunctionGroup.AddFunction("SelectMatrix", AssignerRegularity.PerMatrix, 2, 0, AssignerFunctionLocation.ControlSurface);
            matrixSelectionFunctionGroup.AddFunction("SelectMatrix", AssignerRegularity.PerMatrix, 3, 0, AssignerFunctionLocation.ControlSurface);
            matrixSelectionFunctionGroup.AddFunction("SelectMatrix", AssignerRegularity.PerMatrix, 4, 0, AssignerFunctionLocation.ControlSurface);

            matrixSelectionFunctionGroup.AddFunction("MatrixSelectedInputFormat1");
            matrixSelectionFunctionGroup.AddFunction("MatrixSelectedOutputFormat1");

            var matrixBankSelectionFunctionGroup
                = new FunctionGroup("MatrixBankSelectionFunctions", AssignerRegularity.PerConsole, 0, 0);
            matrixFunctionGroup.AddFunctionGroup(matrixBankSelectionFunctionGroup.Id);
            // Up, Down, Left, Right follows the order of the MatrixNavigation controls.
            matrixBankSelectionFunctionGroup.AddFunction("Matrix.NavigateUp");
            matrixBankSelectionFunctionGroup.AddFunction("Matrix.NavigateDown");
            matrixBankSelectionFunctionGroup.AddFunction("Matrix.NavigateLeft");
            matrixBankSelectionFunctionGroup.AddFunction("Matrix.NavigateRight");

            // These two functions are added to the root after its child groups, matching the two
            // helper controls added last to the control root.
            matrixFunctionGroup.AddFunction("MatrixRoutingPoint", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface);
            matrixFunctionGroup.AddFunction("MatrixBankToScreen", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface);
        }
    }
}
