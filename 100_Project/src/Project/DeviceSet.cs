/*
 * Defines a server job that saves to a file: the base gets a description naming only the file's
 * name, plus a client list from the singleton server's SaveStub.SortVector(). The constructor then
 * keeps the full path, sets two flags, builds the work elements and calls CheckForm.
 */
using System;
using System.Threading;
using System.IO;
using System.Linq;

using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib.Graph;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;

namespace Project {
    public class DeviceSet : ServerInvoker {
        private readonly string filePath;

        public DeviceSet(string queryID) : base(string.Concat("Save to file: '", Path.GetFileName(queryID), "'"), Singleton<TreeNodeManager>.Instance.Server.SaveStub.SortVector(), default(System.Nullable<System.Threading.ThreadPriority>)) {
            filePath = queryID;
            ShowDatabase = true;
            ToggleDevice = true;
            // Must come after the filePath assignment, because the main work element is built from
            // that path.
            CreateWorkElements();
            CheckForm();
        }

        private void CreateWorkElements() {
            MainWorkElement = new BitmapEditor(JobId, Description, filePath, TargetProxies);
            ErrorRecoveryWorkElement = new MethodToken(JobId, "Dummy error recovery work.");
            CancelRecoveryWorkElement = new MethodToken(JobId, "Dummy cancel work");
        }
    }
}
