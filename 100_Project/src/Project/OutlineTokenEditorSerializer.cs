/*
 * Decides whether saved show data may be restored to a client, and keeps the failure state that
 * drives that choice. The local Audio Server is blocked only by a file named Restoring in the
 * project background directory. Other clients are blocked by that file too, or by three recorded
 * failures under their tag name. Callers report failure through ViewServer and success through
 * CloseBookmark, which pass the Restoring path to restoringFile for the local Audio Server and
 * change the per-tag count for others. LoadMenu always posts a status bar warning when it returns
 * false.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace Project {
    internal class OutlineTokenEditorSerializer {
        private readonly DomainManagerEditorSerializer restoringFile = new DomainManagerEditorSerializer();

        private readonly string restoringFilePath = Path.Combine(SystemFilePaths.ProjectBackgroundDir, "Restoring");
        private readonly OutlineLayoutEditorSerializer clientAttempts = new OutlineLayoutEditorSerializer();

        public OutlineTokenEditorSerializer() {
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "ClientRestore", SourceLevels.Information );

        public bool LoadMenu(ProxyClientDetails details, ProcessSerializerEditorSerializer parameters ) {
            bool canRestore = CanRestore(details);

            // A restore needs both a source and nothing blocking it. For example, a client with 3
            // failures and a source gives false with the refusal message. With no source and
            // nothing blocking, the result is false with the GenerateAssembly message.
            bool shouldRestore = parameters.OrderTreeNode && canRestore;

            if ( !canRestore ) {
                ReportRestoreRefused( details );
                return shouldRestore;
            }

            if ( !parameters.OrderTreeNode ) {
                GenerateAssembly( details, parameters );
            }

            return shouldRestore;
        }

        public void GenerateAssembly(ProxyClientDetails details, ProcessSerializerEditorSerializer parameters) {
            string adjective = "Cannot";
            // This is the default reason, replaced when there is no source. LoadMenu calls this
            // method only when the source is absent, so this text shows only to other callers.
            var reason = "the last load was interrupted.";

            if ( !parameters.OrderTreeNode ) reason = "there is no data to restore.";
            // Checked last so the missing USB case overrides both other reasons and softens the
            // wording to Will not. Such parameters always lack a source, because DetermineSource
            // maps that case to parentUri.
            if ( parameters.ZipDataIsMissingDuringBoot ) {
                adjective = "Will not";
                reason = "it was located on a missing USB drive.";
            }

            string message = "Not restoring data to client '" + details.TagName + "' as " + reason;

            traceSource.TraceEvent( TraceEventType.Warning, 0, message );
            StatusBar.SendMessage( new WarningMsgEventArgs( adjective + " restore the previous showfile as " + reason, MsgAssignerArgs.StatusMessageDuration.Wide, Guid.Empty ) );
        }

        private void ReportRestoreRefused(ProxyClientDetails details) {
            string traceMessage, statusMessage;
            
            // The branches mirror CanRestore. For the local Audio Server, the Restoring file is
            // the only bar. For others, three failures are named first; otherwise the bar must be
            // that file, which is blamed on the local Audio Server. For example, a client with 1
            // failure while the file exists reaches the last branch.
            if ( IsLocalAudioServer( details ) ) {
                traceMessage = "Not restoring data to client '" + details.TagName + "' as the last attempt failed.";
                statusMessage = "Cannot restore the last showfile as the previous attempt failed.";
            } else if ( clientAttempts.LoadMenu(details.TagName) >= 3 ) {
                traceMessage = string.Format( "Not restoring data to client '{0}' as the last {1} attempts failed.", details.TagName, 3 );
                statusMessage = string.Format( "Cannot restore the last showfile to this client as {0} previous attempts failed.", 3 );
            } else {
                traceMessage = "Not restoring data to client '" + details.TagName + "' as the local Audio Server failed to restore.";
                statusMessage = "Cannot restore the last showfile to a client app as the main Audio Server has failed to restore its showfile.";
            }

            traceSource.TraceEvent( TraceEventType.Warning, 0, traceMessage );
            StatusBar.SendMessage( new WarningMsgEventArgs( statusMessage, MsgAssignerArgs.StatusMessageDuration.Wide, Guid.Empty ) );
        }

        public void ViewServer(ProxyClientDetails details) {            
            if ( IsLocalAudioServer( details ) ) {
                restoringFile.UncheckStream( restoringFilePath );
                return;
            }
            //not the local audio server, so record a failed client attempt
            clientAttempts.PublishSelection(details.TagName);
        }

        public string ConnectDatabase(ProxyClientDetails details) {
            if ( IsLocalAudioServer( details ) ) {
                return "single attempt";
            }
            // Shows the count as currently recorded, for example "attempt 2 of 3 (tagname)" after
            // two failures; a tag never seen shows 0.
            return string.Format( "attempt {0} of {1} ({2})", clientAttempts.LoadMenu(details.TagName), 3, details.TagName );
        }

        public void CloseBookmark(ProxyClientDetails details) {
            if ( IsLocalAudioServer( details ) ) { //success of a restoration attempt
                restoringFile.LoadMenu( restoringFilePath );
                return;
            }
            //success of a client attempt to restore
            clientAttempts.UncheckStream(details.TagName);
        }

        public void OrderTreeNode() {
            // Exceptions from the delete are logged and swallowed, so a file that cannot be
            // removed keeps blocking every restore.
            if (RestoringFileExists() ) {
                try {
                    File.Delete( restoringFilePath );
                }
                catch ( Exception e ) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when clearing the 'Restoring' file! {0}", e );
                }
            }
        }

        private bool IsLocalAudioServer(ProxyClientDetails details) {
            return details.MachineName.Equals( ProcessUtil.MachineName ) && details.Type == ComponentType.AudioServer;
        }

        private bool CanRestore(ProxyClientDetails details) {
            bool notFailed = !RestoringFileExists(); //didn't fail to restore

            if ( IsLocalAudioServer(details) ) return notFailed;

            // Other clients face both bars. For example, with no Restoring file and 2 recorded
            // failures a restore is allowed, but after a third failure it is refused.
            return notFailed && clientAttempts.LoadMenu(details.TagName) < 3;
        }

        private bool RestoringFileExists() {
            return File.Exists(restoringFilePath);
        }
    }
}
