/*
 * Links licence management actions in the UI to functions on the audio server through the
 * assigner. LoadInScope builds the licence list display under the scope, creates five event
 * controls named with the scope prefix, and assigns each control, and the display, to a
 * per-console network function. Each public action method logs the request, then sends a press
 * followed by a release through its control. The action controls are created only in LoadInScope,
 * so it must run before any action is invoked.
 */
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.ViewModel.Licence
{
    public class LicenceDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly LicenceDetailsListDisplayViewModel licenceDetailsListDisplayViewModel;
        private EventAssignerControl exportEventAssignerControl;
        private EventAssignerControl importEventAssignerControl;
        private EventAssignerControl exportConsoleIdEventAssignerControl;
        private EventAssignerControl deleteExpiredEventAssignerControl;
        private EventAssignerControl deleteInvalidLicenceEventAssignerControl;

        /// <summary>
        /// In design mode no child is created, so the list display property stays null.
        /// </summary>
        public LicenceDetailsViewModel()
        {
            if (ProcessUtil.IsInDesignMode)
            {
                return;
            }
            AddChildren(licenceDetailsListDisplayViewModel = new LicenceDetailsListDisplayViewModel());
        }

        /// <summary>
        /// One static trace source is shared by all instances and logs at Information level.
        /// </summary>
        private static readonly SeverityTraceSource WarnTraceSource = new GuiSeverityTraceSource(nameof(LicenceDetailsViewModel), SourceLevels.Information);

        public LicenceDetailsListDisplayViewModel LicenceDetailsListDisplayViewModel
        { get { return licenceDetailsListDisplayViewModel; } }

        /// <summary>
        /// Press must precede release. The control is null until LoadInScope has run, so calling
        /// this earlier throws NullReferenceException.
        /// </summary>
        public void ExportLicenceDetails()
        {
            WarnTraceSource.TraceInformation("User requested export of licence details data.");
            exportEventAssignerControl.Send(SwitchValueEventArgs.Press);
            exportEventAssignerControl.Send(SwitchValueEventArgs.Release);
        }

        /// <summary>
        /// Same press-and-release sequence as the export, routed to the ImportLicence function.
        /// </summary>
        public void ImportLicenceDetails()
        {
            WarnTraceSource.TraceInformation("User requested import of licence keys.");
            importEventAssignerControl.Send(SwitchValueEventArgs.Press);
            importEventAssignerControl.Send(SwitchValueEventArgs.Release);
        }

        public void ExportConsoleId()
        {
            WarnTraceSource.TraceInformation("User requested export of console id data.");
            exportConsoleIdEventAssignerControl.Send(SwitchValueEventArgs.Press);
            exportConsoleIdEventAssignerControl.Send(SwitchValueEventArgs.Release);
        }

        /// <summary>
        /// Same press-and-release sequence, routed to the DeleteExpiredLicences function.
        /// </summary>
        public void DeleteExpiredLicences()
        {
            WarnTraceSource.TraceInformation("User requested delete of expired licences.");
            deleteExpiredEventAssignerControl.Send(SwitchValueEventArgs.Press);
            deleteExpiredEventAssignerControl.Send(SwitchValueEventArgs.Release);
        }

        /// <summary>
        /// Routed to the DeleteInvalidLicences function through its own control.
        /// </summary>
        public void DeleteInvalidLicences()
        {
            WarnTraceSource.TraceInformation("User requested delete of expired licences.");
            deleteInvalidLicenceEventAssignerControl.Send(SwitchValueEventArgs.Press);
            deleteInvalidLicenceEventAssignerControl.Send(SwitchValueEventArgs.Release);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // This name serves twice: as the build name for the list display and as the network
            // function name it is assigned to further down.
            const string displayFuncName = "DisplayLicenceDetails";
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { LicenceDetailsListDisplayViewModel, displayFuncName }
            });

            const string exportFuncName = "ExportLicence";
            // Every function here shares PerConsole regularity, the arguments 0, 0 and the
            // AudioServer location; only the name varies.
            var exportFuncId = new NetworkFunctionId(exportFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            // The control name is the scope prefix plus the function name, so the control is
            // distinct per scope.
            exportEventAssignerControl = new EventAssignerControl($"{assignerScope.NamePrefix}{exportFuncName}", AssignerRegularity.PerConsole, 0, 0);
            // Binds the control's id to the network function, so later Send calls on this control
            // reach that function.
            Assigner.TheAssigner.AssignById(exportEventAssignerControl.Id, exportFuncId);

            const string importFuncName = "ImportLicence";
            var importFuncId = new NetworkFunctionId(importFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            importEventAssignerControl = new EventAssignerControl($"{assignerScope.NamePrefix}{importFuncName}", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(importEventAssignerControl.Id, importFuncId);

            var displayFuncId = new NetworkFunctionId(displayFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            // The list display is bound by its ControlId to the DisplayLicenceDetails function.
            Assigner.TheAssigner.AssignById(LicenceDetailsListDisplayViewModel.ControlId, displayFuncId);

            const string exCoIdFuncName = "ExportConsoleId";
            // Unlike the others, the control is named ExportConsoleId while the network function
            // is ExportConsoleIdForLicence.
            var exCoIdFuncId = new NetworkFunctionId("ExportConsoleIdForLicence", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            exportConsoleIdEventAssignerControl = new EventAssignerControl($"{assignerScope.NamePrefix}{exCoIdFuncName}", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(exportConsoleIdEventAssignerControl.Id, exCoIdFuncId);

            const string deleteExpFuncName = "DeleteExpiredLicences";
            var deleteExpFuncId = new NetworkFunctionId(deleteExpFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            deleteExpiredEventAssignerControl = new EventAssignerControl($"{assignerScope.NamePrefix}{deleteExpFuncName}", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(deleteExpiredEventAssignerControl.Id, deleteExpFuncId);

            const string deleteInvalidFuncName = "DeleteInvalidLicences";
            var deleteInvalidFuncId = new NetworkFunctionId(deleteInvalidFuncName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            deleteInvalidLicenceEventAssignerControl = new EventAssignerControl($"{assignerScope.NamePrefix}{deleteInvalidFuncName}", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(deleteInvalidLicenceEventAssignerControl.Id, deleteInvalidFuncId);
        }
    }
}
