/*
 * Builds the SNMP agent's object store from standard system and interface objects plus
 * product-specific scalars, whose OIDs sit under a product branch chosen by console family, and
 * defines those scalars. Each status scalar subscribes to an assigner control's DisplayChanged
 * event in its constructor, caches an integer derived from the latest LED event, and serves it
 * read-only. The file also holds an assigner switch for enabling SNMP and an action that copies
 * the MIB file matching the console family to the first removable drive. It also holds a logger
 * that writes one verbose trace line per handled SNMP request.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Objects;
using Lextm.SharpSnmpLib.Pipeline;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using DriveInfo = System.IO.DriveInfo;
using DriveType = System.IO.DriveType;
using File = System.IO.File;
using Path = System.IO.Path;

namespace PRIRORA.Snmp
{
    /// <summary>
    /// Builds the object store served by the SNMP agent.
    /// </summary>
    internal static class SnmpObjects
    {
        /// <summary>
        /// Root to which GetProductOid appends a family suffix to form the product branch.
        /// </summary>
        private const string EnterpriseOid = "1.3.6.1.4.1.28174";

        /// <summary>
        /// Returns EnterpriseOid + ".10" for the broadcast family and EnterpriseOid + ".11" for the
        /// live family, checking broadcast first. If neither flag is set, the assert fires and the
        /// bare enterprise OID is returned, so the first PSU leaf becomes EnterpriseOid +
        /// ".1.1.1.0".
        /// </summary>
        private static string GetProductOid()
        {
            if (Options.Options.IsBroadcastFamily)
                return EnterpriseOid + ".10";
            if (Options.Options.IsLiveFamily)
                return EnterpriseOid + ".11";
            PriroraAssert.Assert(false, "Expected console to be Live or Broadcast");
            return EnterpriseOid;
        }

        /// <summary>
        /// Creates a new store on every call, so every call also creates new controls and event
        /// subscriptions for the product scalars; standard objects are added first, then product
        /// objects.
        /// </summary>
        internal static ObjectStore CreateObjectStore()
        {
            var result = new ObjectStore();
            result.Add(new SysDescr());
            result.Add(new SysObjectId());
            result.Add(new SysContact());
            result.Add(new SysName());
            result.Add(new SysLocation());
            result.Add(new SysServices());
            result.Add(new SysORLastChange());
            result.Add(new SysORTable());
            result.Add(new IfNumber());
            result.Add(new IfTable());
            result.Add(new PRIRORA.Snmp.Uptime());

            // Computed once and shared by all product OIDs below; PsuStatusObject leaves use
            // productOid + ".1.1.n.0" and NicStatusObject leaves use productOid + ".1.2.n.0".
            string productOid = GetProductOid();

            // The two shared PsuStatus entries differ only in the control's last index (0 and 1),
            // giving .1.1.1.0 and .1.1.2.0; on the live family the leaves .1.1.3.0 to .1.1.6.0 are
            // not added, so the subtree has two entries instead of six.
            result.Add(new PsuStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.PsuStatus", AssignerRegularity.Secondary, 0, 0), productOid + ".1.1.1.0"));
            result.Add(new PsuStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.PsuStatus", AssignerRegularity.Secondary, 0, 1), productOid + ".1.1.2.0"));
            if (Options.Options.IsBroadcastFamily)
            {
                result.Add(new PsuStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.MainDspMainPsu", AssignerRegularity.Secondary, 0, 0), productOid + ".1.1.3.0"));
                result.Add(new PsuStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.MainDspBackupPsu", AssignerRegularity.Secondary, 0, 0), productOid + ".1.1.4.0"));
                result.Add(new PsuStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.BackupDspMainPsu", AssignerRegularity.Secondary, 0, 0), productOid + ".1.1.5.0"));
                result.Add(new PsuStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.BackupDspBackupPsu", AssignerRegularity.Secondary, 0, 0), productOid + ".1.1.6.0"));
            }

            // These three NIC leaves exist on every family; the broadcast family adds .1.2.4.0 to
            // .1.2.6.0 below.
            result.Add(new NicStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.DanteNicPrimary", AssignerRegularity.Secondary, 0, 0), productOid + ".1.2.1.0"));
            result.Add(new NicStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.DanteNicSecondary", AssignerRegularity.Secondary, 0, 0), productOid + ".1.2.2.0"));
            result.Add(new NicStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.ConnectivityNic", AssignerRegularity.Secondary, 0, 0), productOid + ".1.2.3.0"));
            if (Options.Options.IsBroadcastFamily)
            {
                result.Add(new NicStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.OcpNicPrimary", AssignerRegularity.Secondary, 0, 0), productOid + ".1.2.4.0"));
                result.Add(new NicStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.OcpNicSecondary", AssignerRegularity.Secondary, 0, 0), productOid + ".1.2.5.0"));
                result.Add(new NicStatusObject(new PRIRORA.NetworkTypes.ControlId("Snmp.Object.StudioIntegrationNic", AssignerRegularity.Secondary, 0, 0), productOid + ".1.2.6.0"));
            }

            return result;
        }
    }

    /// <summary>
    /// Provides the OIDs for LED outputs.
    /// </summary>
    internal sealed class NicStatusObject : ScalarObject
    {
        /// <summary>
        /// Starts at 1 and stays 1 until a DisplayChanged event arrives.
        /// </summary>
        private int status = 1;

        public NicStatusObject(PRIRORA.NetworkTypes.ControlId controlId, string oid) : base(new ObjectIdentifier(oid))
        {
            // The control object is not kept in a field; only the handler subscription links it to
            // this scalar.
            new EventAssignerControl(controlId).DisplayChanged += OnDisplayChanged;
        }

        private void OnDisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs args)
        {
            // Args that are not LED args reset status to 1; an LED event gives 2 for any state
            // other than Off and 3 for Off.
            var led = args as LedValueEventArgs;
            if (led == null)
            {
                this.status = 1;
                return;
            }
            this.status = led.LedStatus != LedStatus.Off ? 2 : 3;
        }

        /// <summary>
        /// The getter wraps the cached value at read time; writes throw AccessFailureException, so
        /// SNMP set requests on this leaf fail.
        /// </summary>
        public override ISnmpData Data
        {
            get { return new Integer32(status); }
            set { throw new AccessFailureException(); }
        }
    }

    /// <summary>
    /// Boolean generic function behind the SNMP-enabled switch, defaulting to false and wired to a
    /// switch assigner function, console storage and no grouping.
    /// </summary>
    internal class SnmpEnabledFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = new BoolValueEventArgs(false);
        private static readonly string[] Keywords = new[] { "Enbl", "Snmp Enabled" };

        public SnmpEnabledFunction(string name, AssignerRegularity regularity, int index, int subIndex)
            : base(DefaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(
                name,
                regularity,
                index,
                subIndex,
                Keywords,
                this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
            // When the process does not support SNMP, the value is forced to false and the switch
            // assigner is marked invalid; the cast requires the GenericAssignerFunction set by
            // SetFunctions above to be a DisableableAssignerFunction.
            if (!ProcessUtil.SupportsSnmp)
            {
                SetValue(BoolValueEventArgs.False, false);
                ((DisableableAssignerFunction) GenericAssignerFunction).SetValidity(false);
            }
        }

        /// <summary>
        /// Does nothing, so a change of this value reaches no hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }

    /// <summary>
    /// Exports the console's MIB file to a removable drive.
    /// </summary>
    /// <see cref="EventTriggerSwitchAssignerFunction"/>
    internal class ExportMibFileAssignerFunction : EventTriggerSwitchAssignerFunction
    {
        /// <summary>
        /// The family flags pick one of these names, which is used both for the source under the
        /// executable's SNMP folder and for the file name on the drive.
        /// </summary>
        private const string LiveMibFileName = "PRIRORA-Live.mib";
        private const string BroadcastMibFileName = "PRIRORA-SystemT.mib";
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ExportDocumentationAssignerFunction", SourceLevels.Information);

        public ExportMibFileAssignerFunction()
            : base(@"Snmp.ExportMibFile", AssignerRegularity.Secondary, 0, 0, new[] { "expt", "Export MIB file" }, ExportMibFile)
        {
        }

        /// <summary>
        /// Shows a status dialog, picks the first drive reported as Removable, makes sure the
        /// export root's SNMP folder exists on it, and replaces any existing copy of the MIB file.
        /// It then hides the dialog and posts a status-bar message. With no removable drive, it
        /// swaps the status dialog for an error dialog and stops; any exception is traced and also
        /// ends in an error dialog.
        /// </summary>
        private static void ExportMibFile()
        {
            ModalDialogManager dialogManager = Singleton<ModalDialog>.Instance.DialogManager;
            // Stays Empty until ShowDialog returns, so the catch block hides the status dialog
            // only if it was shown.
            Guid dialogId = Guid.Empty;
            try
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "User requested export MIB file.");
                dialogId = dialogManager.ShowDialog(CreateRequestData(DialogType.Status, "Beginning export"));
                DriveInfo driveInfo = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == DriveType.Removable);
                if (driveInfo == null)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "No removable drives found.");
                    dialogManager.HideDialog(dialogId);
                    dialogManager.ShowDialog(CreateRequestData(DialogType.Error, "No removable drives found"));
                    return;
                }
                string path = Path.Combine(driveInfo.Name, SystemFilePaths.ProductExportRootDirName, "SNMP");
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                string filename = Options.Options.IsBroadcastFamily ? BroadcastMibFileName : LiveMibFileName;
                string source = Path.Combine(ProcessUtil.ExecutableDirectory, "SNMP", filename);
                string destination = Path.Combine(path, filename);
                // File.Copy without the overwrite flag throws when the destination exists, so an
                // existing file is deleted first.
                if(File.Exists(destination))
                {
                    File.Delete(destination);
                }
                File.Copy(source, destination);
                dialogManager.HideDialog(dialogId);
                StatusBar.SendMessage(new StatusMsgEventArgs("MIB export finished.", MsgAssignerArgs.StatusMessageDuration.Medium));

            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to export MIB file with {0}", ex);
                if(dialogId != Guid.Empty)
                {
                    dialogManager.HideDialog(dialogId);
                }
                dialogManager.ShowDialog(CreateRequestData(DialogType.Error, "Failed to export MIB file"));
            }
        }

        /// <summary>
        /// Every dialog of this action shares the title, the local-only display scope and the setup
        /// menu components; only the type and message vary.
        /// </summary>
        private static RequestData CreateRequestData(DialogType dialogType, string message)
        {
            return new RequestData(dialogType,
                                      "Export MIB",
                                      message,
                                      NetworkDisplayScope.LocalOnly,
                                      RequestData.SetupMenuAppComponents());
        }
    }

    /// <summary>
    /// Traces the requests handled by the SNMP agent.
    /// </summary>
    internal class SnmpRequestLogger : ILogger
    {
        private readonly SeverityTraceSource traceSource;
        /// <summary>
        /// Printed for absent fields: unknown request type, empty variable list, user name on
        /// non-V3 requests, or missing response.
        /// </summary>
        private const string Empty = "-";

        internal SnmpRequestLogger(SeverityTraceSource traceSource)
        {
            this.traceSource = traceSource;
        }

        public void Log(ISnmpContext context)
        {
            // Checks the switch first, so the formatting cost is only paid when verbose tracing is
            // on.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, FormatContext(context));
            }
        }

        /// <summary>
        /// Builds one space-separated line: UTC time, binding address, request type, variable ids,
        /// binding port, V3 user name, sender address, response error code, version, and the
        /// milliseconds elapsed since the context's CreatedTime, measured against local
        /// DateTime.Now.
        /// </summary>
        private static string FormatContext(ISnmpContext context)
        {
            return string.Format(
                "{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}",
                DateTime.UtcNow,
                context.Binding.Endpoint.Address,
                context.Request.TypeCode() == SnmpType.Unknown ? Empty : context.Request.TypeCode().ToString(),
                FormatVariables(context.Request.Pdu().Variables),
                context.Binding.Endpoint.Port,
                context.Request.Version == VersionCode.V3 ? (object)context.Request.Parameters.UserName : Empty,
                context.Sender.Address,
                context.Response == null ? Empty : context.Response.Pdu().ErrorStatus.ToErrorCode().ToString(),
                context.Request.Version,
                DateTime.Now.Subtract(context.CreatedTime).TotalMilliseconds);
        }

        /// <summary>
        /// Joins the variable ids with semicolons by appending each id with a trailing ';' and then
        /// trimming the last character, so ids A and B give "A;B"; an empty collection yields "-".
        /// </summary>
        private static string FormatVariables(System.Collections.Generic.ICollection<Variable> variables)
        {
            if (variables.Count == 0)
            {
                return Empty;
            }
            var result = new System.Text.StringBuilder();
            foreach (var variable in variables)
            {
                result.AppendFormat("{0};", variable.Id);
            }
            if (result.Length > 0)
            {
                result.Length--;
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Provides the OIDs for LED outputs.
    /// </summary>
    internal sealed class PsuStatusObject : ScalarObject
    {
        /// <summary>
        /// Starts at 1 and remains 1 until an LED event reports On.
        /// </summary>
        private int status = 1;

        public PsuStatusObject(PRIRORA.NetworkTypes.ControlId controlId, string oid) : base(new ObjectIdentifier(oid))
        {
            new EventAssignerControl(controlId).DisplayChanged += OnDisplayChanged;
        }

        private void OnDisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs args)
        {
            // Only LED args with LedStatus On change the value: an orange main colour gives 2 and
            // any other colour gives 3. Every other case, including non-LED args and LED states
            // other than On, gives 1, unlike NicStatusObject, where any state other than Off
            // counts.
            var led = args as LedValueEventArgs;
            this.status = (led != null && led.LedStatus == LedStatus.On) ? 
                (led.MainColour == LedColourType.Orange ? 2 : 3)
                : 1;
        }

        /// <summary>
        /// Read-only like NicStatusObject: the value is wrapped as Integer32 at each read, and
        /// writes raise AccessFailureException.
        /// </summary>
        public override ISnmpData Data
        {
            get { return new Integer32(status); }
            set { throw new AccessFailureException(); }
        }
    }
}
