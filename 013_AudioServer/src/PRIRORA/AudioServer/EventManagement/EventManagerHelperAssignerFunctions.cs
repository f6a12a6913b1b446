/*
 * Registers a console-wide switch function, "ProjectSave", whose trigger saves the current project
 * back to its existing path. The function object is created in the constructor and is not kept in
 * a field. A save is skipped without a message when the project path is invalid or the project is
 * a template file. It is refused with a short status-bar error while a client restore is active.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.StatusBarLib;


namespace PRIRORA.AudioServer.EventManagement
{
   public class EventManagerHelperAssignerFunctions
   {
      #region Constructor

      public EventManagerHelperAssignerFunctions()
      {
         new EventTriggerSwitchAssignerFunction("ProjectSave", AssignerRegularity.PerConsole, 0, 0,
            new string[] { "PRSV" }, SaveProject);
      }

      #endregion

      #region Member Methods

      private void SaveProject()
      {
         if (Singleton<Project>.Instance.Server.State.ProjectPathValid &&
            !Singleton<Project>.Instance.Server.State.Metadata.IsTemplateFile)
         {
            string savePath = Singleton<Project>.Instance.Server.State.ProjectPath;

            if (!Singleton<Project>.Instance.Server.ActiveRestoreInProgress)
            {
               // The second argument tags the save with this caller's name.
               Singleton<Project>.Instance.Server.UserSaveAll(savePath, "EVENTMANAGER HELPER");
            }
            else
            {
               // This is likely to happen if you have client connections, and someone is doing a client restore and you try to save from EM
               StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
                     "Cannot launch a showfile save from Event Manager if there's a client restore in progress.",
                     NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
            }
         }
      }

      #endregion
   }
}
