/*
 * Runs the base work for a set of clients. Before it, FormatDirectory is called on the server's
 * project notes. After it, the project temp directory is copied to the background area and
 * DisableRegistry is called on the clients' RestoreInfo.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using ProjectLib = PRIRORA.ProjectLib;

namespace Project
{
   internal class XmlFileOptionsMemoryResolver : TeltanexLayoutMemoryResolver
   {
      private readonly PluginTableMemoryResolver copyToBackgroundWork;

      public XmlFileOptionsMemoryResolver(int id, string description, List<ProxyClient> clients,
                                    ThreadPriority? priority) : base(id, description, clients, priority)
      {
         copyToBackgroundWork = new PluginTableMemoryResolver(this, "Copy to background directory",
                                    SystemFilePaths.ProjectTempDir);
      }

      protected override void DoTheWork()
      {
         FormatDirectory(Singleton<ProjectLib.Project>.Instance.Server.State.ProjectNotes);
         base.DoTheWork();
         // This runs only if base.DoTheWork returns normally, and an exception there also skips
         // the DisableRegistry call.
         copyToBackgroundWork.Run();
         Singleton<ProjectLib.Project>.Instance.Server.Clients.RestoreInfo.DisableRegistry();
      }
   }
}
