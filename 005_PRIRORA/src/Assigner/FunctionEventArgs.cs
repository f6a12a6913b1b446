/*
 * Builds an interactive Assign command that takes ten mandatory arguments describing a function
 * and a control, then asks the global assigner to bind them. The constructor registers FindStore
 * as the handler. When the command runs, FindStore reads each argument by name, converts it to a
 * string, enum or Int32, echoes both identifiers to the console, and passes them as network ids to
 * Assigner.TheAssigner.AssignById.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    internal sealed class FunctionEventArgs
    {
        #region Private Fields

        private readonly Cmd getValue;

        #endregion

        #region Public Constructors

        public FunctionEventArgs()
        {
            // The first five arguments describe the function and the last five the control; each
            // name string must match exactly the key that FindStore reads.
            getValue = new Cmd("Assign", "Assign a function to a control", FindStore,
                new MandatoryArgument("function name", "Function name"),
                new MandatoryArgument("function regularity", "Function regularity"),
                new MandatoryArgument("function regular", "Function regular"),
                new MandatoryArgument("function index", "Function index"),
                new MandatoryArgument("function location", "Function location"),

                new MandatoryArgument("control name", "Control name"),
                new MandatoryArgument("control regularity", "Control regularity"),
                new MandatoryArgument("control regular", "Control regular"),
                new MandatoryArgument("control index", "Control index"),
                new MandatoryArgument("control location", "Control location"));
        }

        #endregion

        #region Public Properties

        public Cmd Cmd
        {
            get
            {
                return getValue;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Uses only its arguments and the global assigner, and touches no instance state.
        /// </summary>
        private static void FindStore(UserArgumentValues argumentValues)
        {
            string handleId;
            argumentValues.GetValueForArgument("function name", out handleId);

            AssignerRegularity functionRegularity;
            // Regularity and location arguments are read as enums, and the regular and index
            // arguments as Int32.
            argumentValues.GetEnumValueForArgument("function regularity", out functionRegularity);

            int functionRegular;
            argumentValues.GetInt32ValueForArgument("function regular", out functionRegular);

            int functionIndex;
            argumentValues.GetInt32ValueForArgument("function index", out functionIndex);

            AssignerFunctionLocation functionLocation;
            argumentValues.GetEnumValueForArgument("function location", out functionLocation);

            string controlId;
            argumentValues.GetValueForArgument("control name", out controlId);

            AssignerRegularity controlRegularity;
            argumentValues.GetEnumValueForArgument("control regularity", out controlRegularity);

            int controlRegular;
            argumentValues.GetInt32ValueForArgument("control regular", out controlRegular);

            int controlIndex;
            argumentValues.GetInt32ValueForArgument("control index", out controlIndex);

            AssignerControlLocation controlLocation;
            argumentValues.GetEnumValueForArgument("control location", out controlLocation);

            // Blank lines frame the two echo lines so the chosen function and control stand apart
            // in console output.
            System.Console.WriteLine();
            System.Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", handleId, functionRegularity, functionRegular, functionIndex, functionLocation);
            System.Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlId, controlRegularity, controlRegular, controlIndex, controlLocation);
            System.Console.WriteLine();

            // AssignById takes the control id first and the function id second, the reverse of the
            // command's argument order, so the ids are swapped here.
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(new NetworkControlId(controlId, controlRegularity, controlRegular, controlIndex, controlLocation), new NetworkFunctionId(handleId, functionRegularity, functionRegular, functionIndex, functionLocation));
        }

        #endregion
    }
}
