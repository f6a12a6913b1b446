  /*
   * Maps each device-parameter argument to a display name and help text, and exposes that mapping
   * as extension methods. LoadPage returns the name, which ControlSetServerLayout uses as the key
   * when it reads argument values. The other three methods wrap the same name and help in
   * different argument-description types, and PrintStub adds a one-character short name. Every
   * method indexes the dictionary directly, so an argument with no entry throws
   * KeyNotFoundException.
   */
  using System;
  using System.Collections.Generic;
  using PRIRORA.CmdInterp;
  using PRIRORA.UtilsLib;

  namespace PRIRORA.IODevice
  {
      /// <summary>
      /// Descriptions of the command line arguments used to identify and set device parameters.
      /// </summary>
      public static class TextFileFactoryServerLayout
      {
          /// special command line arguments
          public struct TreeNodeStreamServerLayout
          {
              public string Name { get; internal set; }

              public string Help { get; internal set; }
          }

          /// <summary>
          /// Holds one entry for each of the five arguments. The names here are the literal keys
          /// users type, so renaming one changes the command syntax.
          /// </summary>
          private static readonly Dictionary<AssemblyDesignerServerLayout, TreeNodeStreamServerLayout>
              argumentDescriptions = new Dictionary<AssemblyDesignerServerLayout, TreeNodeStreamServerLayout>
              {
                  {
                      AssemblyDesignerServerLayout.nextPropStore,
                      new TreeNodeStreamServerLayout
                      {
                          Name = "deviceIOName",
                          Help =
                              "Name of the family of I/O within which the parameter is located."
                      }
                  },
                  {
                      AssemblyDesignerServerLayout.syncObjectCache,
                      new TreeNodeStreamServerLayout
                      {
                          Name = "ioStyle",
                          Help = ToolboxOptionsServerLayout.SearchPartition<string>(Enum.GetNames(typeof (PluginTypeServerLayout.IoSlotId)), false, true)
                      }
                  },
                  {
                      AssemblyDesignerServerLayout.activeManager,
                      new TreeNodeStreamServerLayout
                      {
                          Name = "ioNumber",
                          Help = "1-based number of the device I/O."
                      }
                  },
                  {
                      AssemblyDesignerServerLayout.wrapperDisposed,
                      new TreeNodeStreamServerLayout
                      {
                          Name = "paramName",
                          Help = "Name of the parameter."
                      }
                  },
                  {
                      AssemblyDesignerServerLayout.firstName,
                      new TreeNodeStreamServerLayout
                      {
                          Name = "value",
                          Help = "Value to set the identified parameter to."
                      }
                  },
              };


          /// <summary>
          /// Returns the argument's name, which callers use as the lookup key when they read parsed
          /// command arguments.
          /// </summary>
          public static string LoadPage(this AssemblyDesignerServerLayout argument)
          {
              return argumentDescriptions[argument].Name;
          }

          /// <summary>
          /// Builds a new description object on each call rather than reusing one.
          /// </summary>
          public static TextFileManager SearchPartition(this AssemblyDesignerServerLayout argument)
          {
              var descr = argumentDescriptions[argument];

              return new TextFileManager(descr.Name, descr.Help);
          }

          public static XmlFileStream DeployIcon(this AssemblyDesignerServerLayout argument)
          {
              var descr = argumentDescriptions[argument];

              return new XmlFileStream(descr.Name, descr.Help);
          }


          /// <summary>
          /// Pairs the argument with a short option letter; ControlSetServerLayout passes d, s, n,
          /// p and v.
          /// </summary>
          public static PartitionScope PrintStub(this AssemblyDesignerServerLayout argument, char shortName)
          {
              var descr = argumentDescriptions[argument];

              return new PartitionScope(shortName, descr.Name, descr.Help);
          }
      }
  }
