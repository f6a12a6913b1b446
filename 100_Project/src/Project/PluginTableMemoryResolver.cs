/*
 * Copies a source directory into the server's background area. When the server then reports a last
 * saved directory, it logs that directory as a copy-to-background feedback entry.
 */
using System.IO;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using ProjectLib = PRIRORA.ProjectLib;

namespace Project
{
   internal class PluginTableMemoryResolver : ProjectLib.WorkElement
   {
      private readonly string sourceDir;

      public PluginTableMemoryResolver(WorkElement parent, string description,
                                       string sourceDirectory) : base(parent, description)
      {
         sourceDir = sourceDirectory;
      }
      protected override void DoTheWork()
      {
         Singleton<ProjectLib.Project>.Instance.Server.Background.CopyToBackground(sourceDir);
         DirectoryInfo savedDir = Singleton<ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir();
         if ( savedDir != null )
         {
            // The logged time is the directory's last write time, not the time this element ran,
            // and IsDir marks the path as a directory.
            FeedbackData.Add(new FileModificationLogData
            {
                ModificationType = FileModificationType.CopyToBackgroundDir,
                FsPath = savedDir.FullName,
                ModificationTime = savedDir.LastWriteTime,
                IsDir = true
            });
         }
      }
   }
}
