/*
 * Builds one console command, "Assign", that takes ten mandatory arguments: five describing a
 * function and five describing a control. When the command runs, Assign reads the values back by
 * the same names, converting regularity and location to enums and regular and index to Int32. It
 * echoes both descriptions and hands them to the shared assigner's AssignByName. The argument
 * names are the lookup keys in both the constructor and Assign, so a name changed in one place
 * must be changed in the other.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{

    /// <summary>
    /// Console command to assign a function to a control.
    /// </summary>
    sealed class AssignerCommands
    {
        #region Command
        /// <summary>
        /// The command that assigns a function to a control.
        /// </summary>
        private readonly Cmd m_parentCommand;
        /// <summary>
        /// The command that assigns a function to a control.
        /// </summary>
        public Cmd Command { get { return m_parentCommand; } }
        /// <summary>
        /// Build the commands for controlling this assigner.
        /// </summary>
        public AssignerCommands()
        {
            // The array length must equal the number of slots filled below; any slot left unfilled
            // would stay null.
            Argument[] arguments = new Argument[10];

            // Slots 0 to 4 describe the function and slots 5 to 9 the control, and the command
            // lists the arguments in this order.
            arguments[0] = new MandatoryArgument("function name", "Function name");
            arguments[1] = new MandatoryArgument("function regularity", "Function regularity");
            arguments[2] = new MandatoryArgument("function regular", "Function regular");
            arguments[3] = new MandatoryArgument("function index", "Function index");
            arguments[4] = new MandatoryArgument("function location", "Function location");

            arguments[5] = new MandatoryArgument("control name", "Control name");
            arguments[6] = new MandatoryArgument("control regularity", "Control regularity");
            arguments[7] = new MandatoryArgument("control regular", "Control regular");
            arguments[8] = new MandatoryArgument("control index", "Control index");
            arguments[9] = new MandatoryArgument("control location", "Control location");

            // nameof(Assign) ties the command name to the handler method, so the command is named
            // "Assign".
            m_parentCommand = new Cmd(nameof(Assign), "Assign a function to a control", Assign, arguments);
        }

        /// <summary>
        /// Assign the function given by the argument values to the control given by them.
        /// </summary>
        /// <param name="argumentValues">The argument values for the command.</param>
        private static void Assign(UserArgumentValues argumentValues)
        {
            // Each value is looked up by the exact string used when the argument was created in
            // the constructor.
            argumentValues.GetValueForArgument("function name", out string functionName);
            argumentValues.GetEnumValueForArgument("function regularity", out AssignerRegularity functionRegularity);
            argumentValues.GetInt32ValueForArgument("function regular", out int functionRegular);
            argumentValues.GetInt32ValueForArgument("function index", out int functionIndex);
            // The function location is read as AssignerFunctionLocation, while the control
            // location uses a separate enum, AssignerControlLocation.
            argumentValues.GetEnumValueForArgument("function location", out AssignerFunctionLocation functionLocation);

            argumentValues.GetValueForArgument("control name", out string controlName);
            argumentValues.GetEnumValueForArgument("control regularity", out AssignerRegularity controlRegularity);
            argumentValues.GetInt32ValueForArgument("control regular", out int controlRegular);
            argumentValues.GetInt32ValueForArgument("control index", out int controlIndex);
            argumentValues.GetEnumValueForArgument("control location", out AssignerControlLocation controlLocation);

            Console.WriteLine();
            // Both descriptions are echoed in the order they were read, before the assignment is
            // attempted.
            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlRegular, controlIndex, controlLocation);

            Console.WriteLine();
            // AssignByName takes the control's five values first and the function's five second,
            // the reverse of the order the arguments are entered.
            AssignerLib.Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlRegular, controlIndex, controlLocation, functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
        }
        #endregion
    }
}
