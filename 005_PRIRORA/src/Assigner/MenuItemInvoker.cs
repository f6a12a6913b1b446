/*
 * Defines a command-line "Assign" command and runs it. The constructor registers ten mandatory
 * arguments, five describing a function and five describing a control, and binds them to Exec,
 * while Cmd exposes the built command to whatever registers it. When invoked, Exec reads each
 * argument back by its id, turning regularity and location values into enums and regular and index
 * values into Int32, echoes both descriptions to the console, and then asks the shared Assigner
 * instance to make the assignment by name.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib.Diagnostics;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Assigns a function to a control.
    /// </summary>
    internal sealed class MenuItemInvoker
    {
        /// <summary>
        /// The assign command.
        /// </summary>
        private readonly Cmd cmd;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemInvoker" /> class.
        /// </summary>
        public MenuItemInvoker()
        {
            // Each id below is also the key Exec uses to read the value back, so renaming an id
            // means changing the matching read in Exec; the description is only help text.
            cmd = new Cmd(
                    keys: "Assign",
                    scope: "Assign a function to a control",
                    exec: Exec,
                    args: new Argument[]
                    {
                new MandatoryArgument(id: "function name", description: "Function name"),
                new MandatoryArgument(id: "function regularity", description: "Function regularity"),
                 new MandatoryArgument(id: "function regular", description: "Function regular"),
                  new MandatoryArgument(id: "function index", description: "Function index"),
                   new MandatoryArgument(id: "function location", description: "Function location"),
                   new MandatoryArgument(id: "control name", description: "Control name"),
                     new MandatoryArgument(id: "control regularity", description: "Control regularity"),
                      new MandatoryArgument(id: "control regular", description: "Control regular"),
                       new MandatoryArgument(id: "control index", description: "Control index"),
                        new MandatoryArgument(id: "control location", description: "Control location")
                    });

        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                return cmd;
            }
        }

        /// <summary>
        /// Reads the function and control from the arguments and assigns the function to the control.
        /// </summary>
        /// <param name="args">The user's argument values.</param>
        private static void Exec(UserArgumentValues args)
        {
            // Exec is static and uses no instance state, so every value it needs comes from args,
            // with names kept as strings and the other fields converted to enums or integers.
            args.GetValueForArgument("function name", out String functionName);
            args.GetEnumValueForArgument<AssignerRegularity>("function regularity", out AssignerRegularity functionRegularity);
            args.GetInt32ValueForArgument("function regular", out int functionRegular);
            args.GetInt32ValueForArgument("function index", out int functionIndex);
            args.GetEnumValueForArgument<AssignerFunctionLocation>("function location", out AssignerFunctionLocation functionLocation);

            args.GetValueForArgument("control name", out String controlName);
            args.GetEnumValueForArgument<AssignerRegularity>("control regularity", out AssignerRegularity controlRegularity);
            args.GetInt32ValueForArgument("control regular", out int controlRegular);
            args.GetInt32ValueForArgument("control index", out int controlIndex);
            args.GetEnumValueForArgument<AssignerControlLocation>("control location", out AssignerControlLocation controlLocation);

            // The echo is framed by blank lines and prints the function and then the control, each
            // as five bracketed fields in argument order.
            Console.WriteLine();
            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionRegularity, functionRegular,
                                   functionIndex, functionLocation);
            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlRegular,
                                 controlIndex, controlLocation);
            Console.WriteLine();

            // AssignByName takes the control's five values first and the function's five after,
            // the reverse of the order they are read and printed, so this call must be kept in
            // step with its parameter order.
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlRegular, controlIndex,
                                                 controlLocation, functionName, functionRegularity, functionRegular, functionIndex,
                                                 functionLocation);
        }
    }
}
