/*
 * Restores one proxy client's data from its latest saved restore point. DoTheWork asks the
 * server's restore info to resolve a context for the client. On success it detaches the client's
 * directory, logs the source and points DataDirectoryPath at either unzipped user data or the
 * background path. It then runs the base class's metadata and load steps. On failure it clears
 * project state and the load clients; CloseAssistant follows either branch, but an exception skips
 * it and is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestUtils;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal class AssemblyFactoryOutlineAttribute : MemoryEventArgsOutlineAttribute
    {
        private readonly ProxyClientDetails client;
        private readonly AssemblyDesignerOutlineAttribute restoreInfo;
        private static readonly SeverityTraceSource log = new SeverityTraceSource( "LoadClientFromLatestWorkElement", System.Diagnostics.SourceLevels.Information );

        public AssemblyFactoryOutlineAttribute( int id, string description, ProxyClient proxy )
            : base( id, description, new List<ProxyClient> { proxy } )
        {
            client = proxy.Details;
            // Restore info is fetched once from the project singleton at construction and reused
            // by every call below.
            restoreInfo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.RestoreInfo;
        }

        protected override void DoTheWork()
        {
            try
            {
                DatabaseOptionsOutlineAttribute context = new DatabaseOptionsOutlineAttribute( log );

                // Only when this returns true is the context used for a restore; otherwise nothing
                // is loaded and the clients are cleared.
                if (restoreInfo.ResolveOutline( client, context ))
                {
                    restoreInfo.DetachDirectory( client );

                    RestoreData( context );
                }
                else
                {
                    ClearClientsAfterFailure();
                }

                // Runs after either branch, but not when an exception is thrown above, because it
                // is not in a finally block.
                restoreInfo.CloseAssistant( client );
            }
            catch (Exception e)
            {
                log.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "DoTheWork: encountered exception: {0}", e );
                // A bare throw rethrows the original exception with its stack trace intact, after
                // it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Project state is cleared before the clear work runs; that work waits for async tasks and
        /// clears both client and file-system data for every load client.
        /// </summary>
        private void ClearClientsAfterFailure()
        {
            // On Load failure we need to delete the Clients because we could not figure out data current we have left on the clients
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ClearProjectData();

            ClearClientsWorkElement clearClients = new ClearClientsWorkElement( this, "Fail-safe client clear during restore", ProxyClientsForLoad, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData );
            clearClients.Run();
        }

        private void RestoreData( DatabaseOptionsOutlineAttribute context )
        {
            LogRestore( context );
            // Only a userDataMap source is zipped: it is extracted into the project temp dir,
            // which becomes the data directory. Any other source is read in place from the
            // background path.
            if (context.Source == DatabaseOptionsOutlineAttribute.DomainQueueOutlineAttribute.userDataMap)
            {
                DataDirectoryPath = SystemFilePaths.ProjectTempDir;
                UnzipData(context.CurZipDataPath);
            }
            else
            {
                DataDirectoryPath = context.CurBgndPath;
            }

            // DataDirectoryPath must be set before this call, because JoinActivator reads the
            // metadata and the load data from that directory.
            JoinActivator();
            ClosePage();
        }

        private void LogRestore( DatabaseOptionsOutlineAttribute context )
        {
            string nextResponseType;
            string source;

            // A lastLog source is reported as background data with both paths quoted; any other
            // source is reported as user data. The zip path is always repeated in parentheses in
            // the message.
            if (context.Source == DatabaseOptionsOutlineAttribute.DomainQueueOutlineAttribute.lastLog)
            {
                nextResponseType = "background";
                source = context.CurBgndPath + " \"" + context.CurZipDataPath + "\"";
            }
            else
            {
                nextResponseType = "user";
                source = context.CurZipDataPath;
            }

            string message = "Restoring last " + nextResponseType + " data to " + client.TagName + " from " + source + " (" + context.CurZipDataPath + ") " + restoreInfo.SaveAssembly( client );
            log.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, message );
        }

        private void UnzipData( string zipPath )
        {
            // Extracts into DataDirectoryPath, so that property must already point at the temp dir
            // when this is called.
            ZipWorkElement unzipWork = new ZipWorkElement( this, "UnZip data archive", zipPath, DataDirectoryPath, ZipMode.Uncompress );
            unzipWork.Run();
        }
    }
}
