/*
 * Exposes one output pair of a card as a settings object built from three parameters: a boolean
 * source enable, a boolean clock select and a Rate selection. GenerateAssistant defines the
 * parameters once, registers them, and binds one instance per FileTable by index. Reads build a
 * full RensaviaOutputPairSettings, and writes apply only the fields marked as set. Every parameter
 * change is forwarded through ViewRegistry as a one-field settings object. The clock is held as a
 * boolean and converted through ReferenceStream in both directions. Each instance also owns a
 * DeviceTree created at construction and released on disposal.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using SelectionStack = IODevice.SelectionStack<bool>;

namespace PRIRORA.IOCard
{
    internal class TreeNodeHelper : ContextLoader<RensaviaOutputPairSettings>
    {
        private readonly Dictionary<ConnectionDesigner, DeploymentManager> parentHandler;
        /// <summary>
        /// Shared by all instances. Settings reads are traced as Verbose events and writes as Start
        /// and Stop events, and each message names the instance through ToString.
        /// </summary>
        private static readonly SeverityTraceSource dataCollection = new SeverityTraceSource("IOCard.RensaviaOutputPair", true);
        /// <summary>
        /// Owned by this instance; Dispose sets it to null once released.
        /// </summary>
        private DeviceTree handlerHandle;

        private TreeNodeHelper(int childHandler, FileTable sessionPosition,
            Dictionary<ConnectionDesigner, DeploymentManager> idInstance)
            : base(childHandler, sessionPosition, idInstance.Values.ToArray())
        {
            parentHandler = idInstance;
            OpenResource();
            handlerHandle = new DeviceTree(this);
        }
        
        internal SelectionStack RebuildReference
        {
            get { return parentHandler[ConnectionDesigner.SrcEnable] as SelectionStack; }
        }

        internal SelectionStack ConnectWindow
        {
            get { return parentHandler[ConnectionDesigner.ClockSelect] as SelectionStack; }
        }

        internal SelectionStack<RensaviaOutputPairSettings.Rate> ViewDockingPane
        {
            get { return parentHandler[ConnectionDesigner.RateSelect] as SelectionStack<RensaviaOutputPairSettings.Rate>; }
        }

        public override RensaviaOutputPairSettings ExitPackage
        {
            get
            {
                if (Disposed)
                    return null;

                var newSettings = new RensaviaOutputPairSettings
                {
                    SrcEnabled = RebuildReference.FormattedValue,
                    Clock = ReferenceStream.LoadMenuItem(ConnectWindow.FormattedValue),
                    RateSelection = ViewDockingPane.FormattedValue,
                };
                dataCollection.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this,
                    newSettings);
                return newSettings;
            }
        }

        private void OpenResource()
        {
            RebuildReference.ValueUpdated += OpenServer;
            ConnectWindow.ValueUpdated += NavigateActivity;
            ViewDockingPane.ValueUpdated += ListClient;
        }

        public override bool AllocateStub(RensaviaOutputPairSettings childHandler)
        {
            dataCollection.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, childHandler);
            // Start and Stop are paired through finally, so a Stop event is traced on the early
            // false returns and also when a RequestSet throws.
            try
            {
                if (Disposed)
                    return false;
                if (childHandler == null)
                    return false;
                // Each field is applied independently and an unset field leaves its parameter
                // untouched. The result is true even when no field was set.
                if (childHandler.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    RebuildReference.RequestSet(childHandler.SrcEnabled);
                if (childHandler.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                    ConnectWindow.RequestSet(ReferenceStream.RebuildNode(childHandler.Clock));
                if (childHandler.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    ViewDockingPane.RequestSet(childHandler.RateSelection);
                return true;
            }
            finally
            {
                dataCollection.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, childHandler);
            }
        }

        public override string ToString()
        {
            // The clock is shown here as the raw bool, not as the converted clock value.
            return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", IndexOnCard,
                RebuildReference.FormattedValue, ConnectWindow.FormattedValue, ViewDockingPane.FormattedValue);
        }

        private static Dictionary<ConnectionDesigner, MenuSerializer> OrderOutline(DeploymentLoader childHandler)
        {
            var outlines = new Dictionary<ConnectionDesigner, MenuSerializer>();
            outlines.Add(ConnectionDesigner.SrcEnable,
                childHandler.LoadIcon(ConnectionDesigner.SrcEnable.ToString(), MenuItemStream.activeCancel, true, false));
            outlines.Add(ConnectionDesigner.ClockSelect,
                childHandler.LoadIcon(ConnectionDesigner.ClockSelect.ToString(), MenuItemStream.idMap, false, false));
            outlines.Add(ConnectionDesigner.RateSelect,
                childHandler.ExtractTemplate(ConnectionDesigner.RateSelect.ToString(),
                    MenuItemStream.lastCategory, default(RensaviaOutputPairSettings.Rate)));
            return outlines;
        }

        internal static TreeNodeHelper[] GenerateAssistant(DeploymentLoader childHandler, FileTable[] sessionPosition)
        {
            var outlines = OrderOutline(childHandler);
            childHandler.ListAddin(outlines.Values);
            return
                sessionPosition.Select((zSession,
                    tileIndex) => new TreeNodeHelper(tileIndex, zSession, IconSet.LoadMenuItem(outlines, tileIndex)))
                    .ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Copying to a local and then nulling the field makes a repeated Dispose skip
                    // the DeviceTree.
                    var localHandle = handlerHandle;
                    if (localHandle != null)
                    {
                        localHandle.Dispose();
                        handlerHandle = null;
                    }
                }
            }
            finally
            {
                // Runs in finally so that base cleanup still happens if disposing the DeviceTree
                // throws.
                base.Dispose(disposing);
            }
        }

        private void OpenServer(object childHandler, ParameterValueEventArgs<bool> sessionPosition)
        {
            // Only the changed field is set, so listeners receive a partial update.
            var newSettings = new RensaviaOutputPairSettings
            {
                SrcEnabled = sessionPosition.Value,
            };
            ViewRegistry(newSettings);
        }

        private void NavigateActivity(object childHandler, ParameterValueEventArgs<bool> sessionPosition)
        {
            var newSettings = new RensaviaOutputPairSettings
            {
                Clock = ReferenceStream.LoadMenuItem(sessionPosition.Value),
            };
            ViewRegistry(newSettings);
        }

        private void ListClient(object childHandler, ParameterValueEventArgs<RensaviaOutputPairSettings.Rate> sessionPosition)
        {
            var newSettings = new RensaviaOutputPairSettings
            {
                RateSelection = sessionPosition.Value,
            };
            ViewRegistry(newSettings);
        }

        private enum ConnectionDesigner
        {
            SrcEnable,
            ClockSelect,
            RateSelect,
        }
    }
}
