/*
 * Defines a command-line command named "Assign" that takes ten mandatory arguments: five describe
 * a function and five describe a control. The constructor builds the command once, and the Cmd
 * property hands that instance to the interpreter. When the user runs it, ExecuteAssign reads each
 * argument into a typed value, prints both descriptions to the console, then asks the shared
 * assigner to assign the function to the control by name.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    internal sealed class ClientInvokerConditionSet
    {
        /// <summary>
        /// Built once in the constructor; the Cmd property returns this same instance on every
        /// call.
        /// </summary>
        private readonly Cmd cmd;
        public ClientInvokerConditionSet()
        {
            // The argument names here are the exact keys ExecuteAssign looks up, so renaming one
            // means renaming it in both places; the order listed is the order the user types the
            // values.
            cmd = new Cmd(
                "Assign",
                "Assign a function to a control",
                ExecuteAssign,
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

        /// <summary>
        /// Gets a Cmd that can be used by Cmd Line interpreter
        /// </summary>
        public Cmd Cmd
        {
            get { return cmd; }
        }

        /// <summary>
        /// Static because it uses nothing but the parsed arguments. Regularity and location are
        /// read as enums, and regular and index are read as 32-bit integers.
        /// </summary>
        private static void ExecuteAssign(UserArgumentValues arguments)
        {
            string name;
            arguments.GetValueForArgument("function name", out name);
            AssignerRegularity regularity;
            arguments.GetEnumValueForArgument("function regularity", out regularity);
            int regular;
            arguments.GetInt32ValueForArgument("function regular", out regular);
            int index;
            arguments.GetInt32ValueForArgument("function index", out index);
            AssignerFunctionLocation location;
            arguments.GetEnumValueForArgument("function location", out location);

            string controlName;
            arguments.GetValueForArgument("control name", out controlName);
            AssignerRegularity controlRegularity;
            arguments.GetEnumValueForArgument("control regularity", out controlRegularity);
            int controlRegular;
            arguments.GetInt32ValueForArgument("control regular", out controlRegular);
            int controlIndex;
            arguments.GetInt32ValueForArgument("control index", out controlIndex);
            AssignerControlLocation controlLocation;
            arguments.GetEnumValueForArgument("control location", out controlLocation);

            // Both descriptors are printed before the assignment call, so the request is already
            // on the console if AssignByName throws.
            System.Console.WriteLine();
            System.Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", name, regularity, regular, index, location);
            System.Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlRegular, controlIndex, controlLocation);
            System.Console.WriteLine();

            // The control descriptor comes first here, then the function descriptor, which is the
            // reverse of the order in which they were read and printed.
            AssignerLib.Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlRegular, controlIndex, controlLocation, name, regularity, regular, index, location);
        }
    }
}
