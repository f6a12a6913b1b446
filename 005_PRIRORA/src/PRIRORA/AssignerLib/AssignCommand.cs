/*
 * Defines an "Assign" console command that links a function to a control. The constructor declares
 * eleven mandatory arguments, five for the function and five for the control plus its name.
 * ProcessAssignCommand reads them back by the same name strings, echoes both identities to the
 * console and hands them to the assigner. Because arguments are looked up by name, a string
 * renamed in one place but not the other will not match.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// An object providing the command used to assign a function to a control
    /// </summary>
    sealed class AssignCommand
    {
        #region Constructors

        /// <summary>
        /// Constructs a <see cref="AssignCommand"/> object, creating the command for assigning
        /// </summary>
        public AssignCommand()
        {
            // Each argument name here is the key later read in ProcessAssignCommand, so the two
            // sets of strings must stay identical.
            m_AddCommand = new Cmd("Assign","Assign a function to a control", ProcessAssignCommand, new Argument[] {
                new MandatoryArgument("function name", "Function name"),

                new MandatoryArgument("function regularity", "Function regularity"),
                new MandatoryArgument("function regular", "Function regular"),
                new MandatoryArgument("function index", "Function index"),
                new MandatoryArgument("function location", "Function location"),

                new MandatoryArgument("control name", "Control name"),

                new MandatoryArgument("control regularity", "Control regularity"),
                new MandatoryArgument("control regular", "Control regular"),
                new MandatoryArgument("control index", "Control index"),
                new MandatoryArgument("control location", "Control location")});
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The callback is static, so the command needs no state from this object once built.
        /// </summary>
        public Cmd Cmd { get { return m_AddCommand; } }

        #endregion

        #region Private Fields

        readonly Cmd m_AddCommand;

        #endregion

        #region Commands processing
        /// <summary>
        /// Process the assign command.
        /// </summary>
        /// <param name="arguments"></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        static void ProcessAssignCommand(UserArgumentValues arguments)
        {
            string functionName;
            arguments.GetValueForArgument("function name", out functionName);

            AssignerRegularity functionRegularity;
            arguments.GetEnumValueForArgument("function regularity", out functionRegularity);

            Int32 functionRegular;
            arguments.GetInt32ValueForArgument("function regular", out functionRegular);

            Int32 functionIndex;
            arguments.GetInt32ValueForArgument("function index", out functionIndex);

            // Location is read only here; it is what separates these network ids from the plain
            // FunctionId used by the adaptors.
            AssignerFunctionLocation functionLocation;
            arguments.GetEnumValueForArgument("function location", out functionLocation);

            string controlName;
            arguments.GetValueForArgument("control name", out controlName);

            AssignerRegularity controlRegularity;
            arguments.GetEnumValueForArgument("control regularity", out controlRegularity);

            Int32 controlRegular;
            arguments.GetInt32ValueForArgument("control regular", out controlRegular);

            Int32 controlIndex;
            arguments.GetInt32ValueForArgument("control index", out controlIndex);

            AssignerControlLocation controlLocation;
            arguments.GetEnumValueForArgument("control location", out controlLocation);

            // The parsed values are printed before assignment, so the echo shows what was parsed
            // even if assigning then fails.
            Console.WriteLine();
            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlRegular, controlIndex, controlLocation);
            Console.WriteLine();

            // The control id is passed first and the function id second, the same order as the
            // adaptors' AssignById calls.
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(
                new NetworkControlId(controlName, controlRegularity, controlRegular, controlIndex, controlLocation),
                new NetworkFunctionId(functionName, functionRegularity, functionRegular, functionIndex, functionLocation));
        }
        #endregion
    }
}
