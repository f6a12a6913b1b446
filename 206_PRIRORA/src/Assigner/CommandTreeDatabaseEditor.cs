/*
 * Defines the interpreter command "Assign", which takes ten mandatory arguments, five describing a
 * function and five describing a control, and passes them to the shared assigner. The constructor
 * builds the Cmd with Assign as its handler, and callers reach it through the Cmd property. When
 * the command runs, Assign reads each value back by argument name, echoes both groups to the
 * console and then requests the assignment.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.Assigner
{
    internal sealed class CommandTreeDatabaseEditor
    {
        /// <summary>
        /// Built once in the constructor and only exposed read-only, so every caller receives the
        /// same command instance.
        /// </summary>
        private readonly Cmd cmd;

        public CommandTreeDatabaseEditor()
        {
            // Each argument's first string is the key that Assign later looks up, so renaming an
            // argument here means changing the matching lookup string in Assign as well.
            cmd = new Cmd("Assign", "Assign a function to a control", Assign,
                new MandatoryArgument("function name", "Function name"),
                new MandatoryArgument("function regularity", "Function regularity"),
                new MandatoryArgument("function regular", "Function regular"),
                new MandatoryArgument("function index", "Function index"),
                new MandatoryArgument("function location", "Function location"),
                new MandatoryArgument("control name", "Control name"),
                new MandatoryArgument("control regularity", "Control regularity"),
                new MandatoryArgument("control regular", "Control regular"),
                new MandatoryArgument("control index", "Control index"),
                new MandatoryArgument("control location", "Control location")
            );
        }

        public Cmd Cmd { get { return cmd; } }

        // Assign the function to the control.
        private static void Assign(UserArgumentValues args)
        {
            string name;
            // The function's five values are read as a name, a regularity enum, two integers and a
            // location enum, in the same order they are declared on the command.
            args.GetValueForArgument("function name", out name);
            NetworkTypes.AssignerRegularity regularity;
            args.GetEnumValueForArgument("function regularity", out regularity);
            int regular;
            args.GetInt32ValueForArgument("function regular", out regular);
            int index;
            args.GetInt32ValueForArgument("function index", out index);
            NetworkTypes.AssignerFunctionLocation location;
            args.GetEnumValueForArgument("function location", out location);
            
            string controlName;
            args.GetValueForArgument("control name", out controlName);
            NetworkTypes.AssignerRegularity controlRegularity;
            args.GetEnumValueForArgument("control regularity", out controlRegularity);
            int controlRegular;
            args.GetInt32ValueForArgument("control regular", out controlRegular);
            int controlIndex;
            args.GetInt32ValueForArgument("control index", out controlIndex);
            NetworkTypes.AssignerControlLocation controlLocation;
            args.GetEnumValueForArgument("control location", out controlLocation);

            // Both groups are echoed in bracketed form before the call, so the user can see which
            // parsed values were used.
            Console.WriteLine();
            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", name, regularity, regular, index, location);
            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlRegular, controlIndex, controlLocation);
            Console.WriteLine();

            // AssignByName takes the control's five values first and the function's five second,
            // which is the reverse of the command-line order, so the two groups must not be
            // swapped here.
            AssignerLib.Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlRegular, controlIndex, controlLocation, name, regularity, regular, index, location);
        }
    }
}
