/*
 * Implements a switch function that runs a fader calibration on a ConditionTypeStubLoader when the
 * hardware update fires. The constructor wires the control, command and toolbox parts around this
 * instance. UpdateHardware logs the request and hands the work to a background task. The
 * syncObjectHeader flag stops a second calibration from starting while one is still running.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    internal class IconProviderStubLoader : TemplateStackRegistryTree
    {
        private static readonly SeverityTraceSource userDataCollection = new SeverityTraceSource("CalibrateFadersSwitchFunction", true);
        private readonly ConditionTypeStubLoader currentNode;
        /// <summary>
        /// True while no calibration is running. It is cleared before the task starts and set again
        /// when the task ends, whether it succeeded or failed.
        /// </summary>
        private bool syncObjectHeader = true;

        public IconProviderStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, ConditionTypeStubLoader userDataID)
            : base(BoolValueEventArgs.False)
        {
            PrintFunction(new ControlTypeRegistryTree(urlList, cancelInitialized, parentVersion, childUrl, new[] {"Cal"}, this), new CommandServiceRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));
            currentNode = userDataID;
        }

        protected override void UpdateHardware()
        {
            ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new DebugMsgEventArgs("Calibrating faders.", 15));
            SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");
            // A press while the flag is false only logs the request, and no second task is queued.
            if (syncObjectHeader)
            {
                syncObjectHeader = false;
                Task.Factory.StartNew(UncheckActivator);
            }
        }

        private void UncheckActivator()
        {
            try
            {
                // SplitStore here is paired with DisconnectDialog in the finally block, so the
                // closing call runs whether the two calibration steps succeed or throw.
                StoreEventArgsStubLoader.SplitStore("CalibrateFadersSwitchFunction");
                currentNode.GenerateReference();
                currentNode.OrderLine();
                // The flag is set back here on success and in the catch block on failure, so
                // further presses can start a new calibration.
                syncObjectHeader = true;
            }
            catch (System.Exception e)
            {
                // The exception is only traced and not rethrown, so a failed calibration ends
                // quietly.
                userDataCollection.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", e);
                syncObjectHeader = true;
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();
            }
        }
    }
}
