/*
 * Provides the console command "Assign", which binds a function to a control from ten mandatory
 * positional arguments. Five arguments describe the function and five describe the control. The
 * constructor builds the Cmd, and JoinDirectory exposes it so it can be registered. Execute reads
 * each argument into a typed local, prints both descriptions, and calls the shared assigner.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
  sealed class ResourceTypeMemoryResolver
  {
    private readonly Cmd cmd;

    public ResourceTypeMemoryResolver()
    {
      // The argument names here are the keys Execute uses to read values back, so renaming one
      // requires the same change in Execute.
      cmd = new Cmd("Assign", "Assign a function to a control", Execute,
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

    public Cmd JoinDirectory { get { return cmd; } }

    private static void Execute(UserArgumentValues args)
    {
      // ReSharper disable RedundantAssignment
      string functionName;
      // Each value is read by the exact name declared in the constructor; "function regular" and
      // "control regular" fill the locals functionComponent and controlComponent.
      args.GetValueForArgument("function name", out functionName);

      AssignerRegularity functionRegularity;
      // Regularity and location arguments are read as enum values, while "regular" and "index" are
      // read as Int32.
      args.GetEnumValueForArgument("function regularity", out functionRegularity);

      int functionComponent;
      args.GetInt32ValueForArgument("function regular", out functionComponent);

      int functionIndex;
      args.GetInt32ValueForArgument("function index", out functionIndex);

      AssignerFunctionLocation functionLocation;
      args.GetEnumValueForArgument("function location", out functionLocation);

      string controlName;
      args.GetValueForArgument("control name", out controlName);

      AssignerRegularity controlRegularity;
      args.GetEnumValueForArgument("control regularity", out controlRegularity);

      int controlComponent;
      args.GetInt32ValueForArgument("control regular", out controlComponent);

      int controlIndex;
      args.GetInt32ValueForArgument("control index", out controlIndex);

      AssignerControlLocation controlLocation;
      args.GetEnumValueForArgument("control location", out controlLocation);
      // ReSharper restore RedundantAssignment

      Console.WriteLine();
      // The bracketed echo lists the values in argument order, which lets the user check the
      // parsed input before the assignment runs.
      Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionRegularity, functionComponent, functionIndex, functionLocation);
      Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlComponent, controlIndex, controlLocation);
      Console.WriteLine();

      // AssignByName takes the control fields first and the function fields second, the reverse of
      // the order in which the command reads them.
      PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlComponent, controlIndex, controlLocation, functionName, functionRegularity, functionComponent, functionIndex, functionLocation);
    }
  }
}
