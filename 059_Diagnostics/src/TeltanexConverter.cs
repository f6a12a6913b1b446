/*
 * Builds the "DISPatcher" command group by chaining nine sub-commands, each built from the same
 * processor, with the auto-reset command using its SaveStream context. The group is passed to a
 * new ActivitySet along with DeployBuilder and then handed to the shared ResourceList.
 */
namespace PRIRORA.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    public static class TeltanexConverter
    {
      /// <summary>
      /// Constructs a <see cref="DatabaseProvider"/> to group Presentation Framework dispatcher profiling sub-commands under
      /// the main "DISP" command.
      /// </summary>
      /// <param name="processor">Operations processor commands context.</param>
      public static void DisposeMenu(TeltanexLoader processor)
      {
        var request = new DatabaseProvider("DISPatcher", "Dispatcher profiling commands").
          ChangeAssembly(new AssistantResolver(processor).Cmd).
          ChangeAssembly(new XmlFileContext(processor).Cmd).
          ChangeAssembly(new NodeOptions(processor).Cmd).
          ChangeAssembly(new NodeSettings(processor).Cmd).
          ChangeAssembly(new QueueQueue(processor).PrintGroup).
          ChangeAssembly(new ComponentContext(processor).Cmd).
          ChangeAssembly(new EditorCollection(processor).Cmd).
          ChangeAssembly(new SelectionInvoker(processor).Cmd).
          ChangeAssembly(new CommandTree(processor.SaveStream).Cmd);

        new ActivitySet(request, processor.DeployBuilder);
        // The group is handed to the single shared ResourceList instance through OrderMenu.
        Singleton<ResourceList>.Instance.OrderMenu(request);
      }
    }
}
