/*
 * A queued command that saves to a file: it names itself after the file, builds a LineQueue main
 * element and placeholder recovery elements, and then calls FreeNode.
 */
#region Using directives
using System.IO;

using PRIRORA.UtilsLib;
#endregion

namespace Project
{
    public class DatabaseToken : ControlQueue {
        private readonly string fileName;
        /// <summary>
        /// Only the name part of the path is shown, so "C:\data\a.prj" gives "Save to file:
        /// 'a.prj'".
        /// </summary>
        public DatabaseToken(string fileName)
            : base(@"Save to file: '" + Path.GetFileName(fileName) + @"'", 
                Singleton<ClientResolver>.Instance.Server.DisableNode.FindDockingPane()) {
            this.fileName = fileName;
            UncheckAddin = true;
            IncreasePane = true;

            // fileName is assigned before this call because CreateWorkElements passes it to
            // LineQueue.
            CreateWorkElements();

            FreeNode();
        }

        #region Command methods

        private void CreateWorkElements() {
            MainWorkElement = new LineQueue(JobId, Description, fileName, TargetProxies);
            ErrorRecoveryWorkElement = new DiskProvider(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement = new DiskProvider(JobId, "Dummy cancel work");
        }

        #endregion
    }
}
