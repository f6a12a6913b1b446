/*
 * Defines an "Assign" console command with ten mandatory arguments: five describe a function and
 * five describe a control, each as name, regularity, regular, index and location. The constructor
 * builds the command once, with the static SaveStream as its callback, and the Cmd property
 * exposes it. When the command runs, SaveStream reads every argument back by the same name string,
 * typed as string, enum or Int32. It then prints both descriptions and hands them to the shared
 * Assigner.TheAssigner instance through AssignByName.
 */
namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Command which assigns a function to a control by name
    /// </summary>
    internal sealed class ClientConverter
    {
        /// <summary>
        /// Built once in the constructor and never replaced, so every read of Cmd returns the same
        /// command object.
        /// </summary>
        private readonly PRIRORA.CmdInterp.Cmd activeSession;

        public ClientConverter()
        {
            // The argument name strings double as lookup keys in SaveStream and must stay
            // identical there; the function's five arguments are declared before the control's
            // five.
            activeSession = new PRIRORA.CmdInterp.Cmd("Assign", "Assign a function to a control", SaveStream,
                 new PRIRORA.CmdInterp.MandatoryArgument("function name", "Function name"),
                 new PRIRORA.CmdInterp.MandatoryArgument("function regularity", "Function regularity"),

                 new PRIRORA.CmdInterp.MandatoryArgument("function regular", "Function regular"),
                 new PRIRORA.CmdInterp.MandatoryArgument("function index", "Function index"),
                 new PRIRORA.CmdInterp.MandatoryArgument("function location", "Function location"),
                 new PRIRORA.CmdInterp.MandatoryArgument("control name", "Control name"),
                 new PRIRORA.CmdInterp.MandatoryArgument("control regularity", "Control regularity"),

                 new PRIRORA.CmdInterp.MandatoryArgument("control regular", "Control regular"),
                 new PRIRORA.CmdInterp.MandatoryArgument("control index", "Control index"),
                 new PRIRORA.CmdInterp.MandatoryArgument("control location", "Control location"));
        }

        public PRIRORA.CmdInterp.Cmd Cmd => activeSession;

        /// <summary>
        /// Static, so it uses no instance state; the parameter holds the values the user typed for
        /// the arguments declared in the constructor.
        /// </summary>
        private static void SaveStream(PRIRORA.CmdInterp.UserArgumentValues activeSession)
        {
            activeSession.GetValueForArgument("function name", out string functionName);
            activeSession.GetEnumValueForArgument("function regularity", out PRIRORA.NetworkTypes.AssignerRegularity functionregularity);

            activeSession.GetInt32ValueForArgument("function regular", out int functionregular);
            activeSession.GetInt32ValueForArgument("function index", out int functionindex);
            activeSession.GetEnumValueForArgument("function location", out PRIRORA.NetworkTypes.AssignerFunctionLocation functionlocation);

            activeSession.GetValueForArgument("control name", out string widgetName);
            activeSession.GetEnumValueForArgument("control regularity", out PRIRORA.NetworkTypes.AssignerRegularity regularity);

            activeSession.GetInt32ValueForArgument("control regular", out int regular);
            activeSession.GetInt32ValueForArgument("control index", out int index);
            activeSession.GetEnumValueForArgument("control location", out PRIRORA.NetworkTypes.AssignerControlLocation controllocation);

            System.Console.WriteLine();
            // Placeholders 0 to 4 take the five function values in declaration order; enum values
            // print through their ToString.
            System.Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionregularity, functionregular, functionindex, functionlocation);
            System.Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", widgetName, regularity, regular, index, controllocation);
            System.Console.WriteLine();

            // AssignByName takes the control's five values first and the function's five second,
            // the reverse of the command's argument order.
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(widgetName, regularity, regular, index, controllocation,
                                                              functionName, functionregularity, functionregular, functionindex, functionlocation);
        }
    }
}
