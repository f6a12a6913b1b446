  /*
   * Implements a remote shell command, registered as "PARAM", that reads or writes the parameters
   * of one I/O device. The constructor registers NavigateDialog as the command handler along with
   * the option list from CheckMenuItem. NavigateDialog passes the arguments to CopyEmulator.
   * CopyEmulator picks the parameters in three steps: by I/O name, style and optional number; then
   * by an optional name substring; then it either sets a value on each chosen parameter or prints
   * them as a table. The two tables are static column sets built from the small getter methods at
   * the end.
   */
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.ComponentModel.Composition;
  using PRIRORA.CmdInterp;
  using PRIRORA.SolraLor.Domains;

  namespace PRIRORA.IODevice
  {
      /// <summary>
      /// Handles the ability to get and set I/O device parameters.
      /// </summary>
      public class ControlSetServerLayout
      {
          /// <summary>
          /// The device every PARAM invocation from this instance acts on; it is assigned once in
          /// the constructor.
          /// </summary>
          private readonly OptionsAttributeServerLayout ioDevice;

          public ControlSetServerLayout(OptionsAttributeServerLayout ioDevice, PartitionSerializer shell)
          {
              this.ioDevice = ioDevice;

              // Registration happens in the constructor, so the command exists as soon as the
              // layout is created; the help text embeds the device's string form.
              shell.CheckMenuItem(new TreeNodeSerializer("PARAM",
                  string.Format("Gets/sets values of device parameters of {0}.", ioDevice),
                  NavigateDialog, CheckMenuItem.ToArray()));
          }

          /// <summary>
          /// Builds a new array on each read, one option per argument CopyEmulator looks for; the
          /// short names are d, s, n, p, i and v.
          /// </summary>
          public static IEnumerable<BuilderStack> CheckMenuItem
          {
              get
              {
                  return new BuilderStack[]
                  {
                      TextFileFactoryServerLayout.PrintStub(AssemblyDesignerServerLayout.nextPropStore, 'd'),
                      TextFileFactoryServerLayout.PrintStub(AssemblyDesignerServerLayout.syncObjectCache, 's'),
                      TextFileFactoryServerLayout.PrintStub(AssemblyDesignerServerLayout.activeManager, 'n'),
                      TextFileFactoryServerLayout.PrintStub(AssemblyDesignerServerLayout.wrapperDisposed, 'p'),

                      new ProjectTable('i', InputOption, "Print the accepted input values."),

                      TextFileFactoryServerLayout.PrintStub(AssemblyDesignerServerLayout.firstName, 'v'),
                  };
              }
          }

          /// <summary>
          /// Any exception from the lookup or the set is caught here and printed, so a bad argument
          /// never leaves the handler.
          /// </summary>
          private void NavigateDialog(DriveInfo args)
          {
              try
              {
                  CopyEmulator(args, ioDevice);
              }
              catch (Exception ex)
              {
                  Console.WriteLine("Encountered an error getting/setting device parameter values: {0}",
                      ex.Message);
              }
          }

          /// <summary>
          /// Gets or sets the values of the parameters of the given I/O device.
          /// </summary>
          /// <param name="args">The remote shell command arguments.</param>
          /// <param name="ioDevice">The I/O device.</param>
          public static void CopyEmulator(DriveInfo args, OptionsAttributeServerLayout ioDevice)
          {
              IEnumerable<GroupEventArgsServerLayout> ioParams;

              string paramName;
              // When an I/O name is given, the search is narrowed to that I/O family, and a style
              // becomes mandatory.
              if (args.UncheckMethod(AssemblyDesignerServerLayout.nextPropStore.LoadPage(), out paramName))
              {
                  PluginTypeServerLayout.IoSlotId ioStyle;
                  // A name without a style is rejected with a message, and nothing is listed or
                  // set.
                  if (
                      !args.GenerateDockingPane(AssemblyDesignerServerLayout.syncObjectCache.LoadPage(),
                          out ioStyle))
                  {
                      Console.WriteLine("{0} must be supplied if {1} is specified.", AssemblyDesignerServerLayout.syncObjectCache,
                          AssemblyDesignerServerLayout.nextPropStore);

                      return;
                  }

                  int ioIndex;
                  // With a number, exactly one matching I/O is looked up; without one, every I/O
                  // of that name and style is used.
                  if (args.ExitActivator(AssemblyDesignerServerLayout.activeManager.LoadPage(), out ioIndex))
                  {
                      var devParam = EditorTreeServerLayout.DeployIcon(ioDevice, paramName, ioStyle, ioIndex);
                      if (devParam == null)
                      {
                          Console.WriteLine("Failed to find \"{0}\" {1} {2} in \"{3}\"",
                              paramName, ioStyle, ioIndex, ioDevice);

                          return;
                      }

                      // The parameters are copied into an array, so later filtering works on a
                      // fixed snapshot.
                      ioParams = devParam.ViewForm.ToArray();
                  }
                  else
                  {
                      var devParams = EditorTreeServerLayout.DeployIcon(ioDevice, paramName, ioStyle);
                      if (devParams == null)
                      {
                          Console.WriteLine("Failed to find \"{0}\" {1} in \"{2}\"", paramName, ioStyle,
                              ioDevice);

                          return;
                      }
                      // The parameters of all matching I/Os are flattened into one array.
                      ioParams = devParams.SelectMany(param => param.ViewForm).ToArray();
                  }
              }
              else
              {
                  // With no I/O name, every parameter of every I/O on the device is used; this
                  // sequence stays lazy and is enumerated by the later steps.
                  var devices = EditorTreeServerLayout.DisconnectAspect(ioDevice);
                  ioParams = devices.SelectMany(device => device.ViewForm);
              }

              string paramSubstr;
              // The optional substring filter is case-insensitive because both sides are lowered;
              // for example, "gain" keeps a parameter named "InputGain".
              if (args.UncheckMethod(AssemblyDesignerServerLayout.wrapperDisposed.LoadPage(), out paramSubstr))
              {
                  // The lowered substring is computed once here rather than again for each
                  // parameter the filter tests.
                  var memPartn = new
                  {
                      paramSub = paramSubstr.ToLower()
                  };

                  ioParams = ioParams.Where(ioParam => ioParam.Name.ToLower().Contains(memPartn.paramSub));
              }

              string valueStr;
              // Supplying a value switches to set mode: each selected parameter parses and applies
              // the text itself, and one success or failure line is printed per parameter. If
              // nothing matched, nothing is printed. No table follows.
              if (args.UncheckMethod(AssemblyDesignerServerLayout.firstName.LoadPage(), out valueStr))
              {
                  foreach (var ioParam in ioParams)
                      Console.WriteLine(ioParam.FreeTreeNode(valueStr)
                          ? "Set \"{0}\" to \"{1}\""
                          : "Failed to set \"{0}\" to \"{1}\"",
                          ioParam.Name, valueStr);

                  return;
              }

              {
                  // The "input" flag chooses the accepted-input table over the full values table.
                  var dialect = args.QuoteReference(InputOption) ? acceptedInputTable : valuesTable;
                  Console.WriteLine(dialect.QuoteReference(ioParams));
              }
          }

          private static MenuContextServerLayout GetHostIo(GroupEventArgsServerLayout dev)
          {
              // The "as" cast yields null when the host is some other type.
              return dev.Host as MenuContextServerLayout;
          }

          /// <summary>
          /// Renders the host column as the I/O style followed by the name of the host's number
          /// viewed as a Domain.
          /// </summary>
          private static object DescribeIo(MenuContextServerLayout dev)
          {
              var ioNumber = dev.Quote;

              return string.Format("{0} {1}", ioNumber.IOStyle, ((Domain)ioNumber).Name);
          }

          #region Static constructor

          /// <summary>
          /// Columns for the default listing: host, name, current value, enabled, read-only,
          /// propagation, whether it can be set, and colour.
          /// </summary>
          private static readonly Assistant<GroupEventArgsServerLayout>
              valuesTable =
                  new Assistant<GroupEventArgsServerLayout>(new ActivityDesigner<GroupEventArgsServerLayout>[]
                  {
                      ActivityDesigner<GroupEventArgsServerLayout>.PrintStub<MenuContextServerLayout>("host",
                          GetHostIo, DescribeIo, null)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("name", GetName)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("value", GetValue)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("enabled", GetEnabled)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("read-only", GetReadOnly)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("propagation", GetPropagation)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("can set", GetCanSet)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("colour", GetColour)
                  });

          /// <summary>
          /// Columns for the "input" listing, which pairs each parameter name with the text
          /// describing the values it accepts.
          /// </summary>
          private static readonly Assistant<GroupEventArgsServerLayout>
              acceptedInputTable =
                  new Assistant<GroupEventArgsServerLayout>(new ActivityDesigner<GroupEventArgsServerLayout>[]
                  {
                      new ActivityDesigner<GroupEventArgsServerLayout>("name", GetInputName)
                      , new ActivityDesigner<GroupEventArgsServerLayout>("accepted input", GetAcceptedInput)
                  });

          #endregion

          #region VALUES column

          private static object GetName(GroupEventArgsServerLayout devParam)
          {
              return devParam.Name;
          }

          private static object GetValue(GroupEventArgsServerLayout devParam)
          {
              return devParam.SortXmlFile;
          }

          private static object GetEnabled(GroupEventArgsServerLayout devParam)
          {
              return ProcessScope.EnablePane(devParam.IsEnabled);
          }

          private static object GetReadOnly(GroupEventArgsServerLayout devParam)
          {
              // Read-only is shown through the same yes/no formatter as the other flags.
              var val = ProcessScope.EnablePane(devParam.IsReadOnly);

              // " (local)" is appended after the read-only text when the parameter's
              // AttachTeltanex flag is set.
              if (devParam.AttachTeltanex)
                  val += " (local)";

              return val;
          }

          private static object GetPropagation(GroupEventArgsServerLayout devParam)
          {
              return devParam.PropagationPolicy;
          }

          private static object GetCanSet(GroupEventArgsServerLayout devParam)
          {
              // The "can set" column reflects LoadClient, which is separate from the read-only
              // flag shown above.
              return ProcessScope.EnablePane(devParam.LoadClient);
          }

          private static object GetColour(GroupEventArgsServerLayout devParam)
          {
              return devParam.Colour;
          }

          private static object GetInputName(GroupEventArgsServerLayout devParam)
          {
              return devParam.Name;
          }


          private static object GetAcceptedInput(GroupEventArgsServerLayout devParam)
          {
              // The accepted-input text comes from the parameter type itself; the enum and boolean
              // bases each supply their own.
              return devParam.ProcessIcon;
          }

          #endregion

          /// <summary>
          /// The key of the flag-only option, with short name 'i', that selects the accepted-input
          /// table.
          /// </summary>
          private const string InputOption = "input";
      }

  }
