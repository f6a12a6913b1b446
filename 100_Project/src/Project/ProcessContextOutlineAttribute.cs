/*
 * Abstract base that drives a load across several proxy clients. The constructor prepares one
 * version-check element per client and one pre-clear element for all of them. ClosePage needs
 * DataLoadWork set and already run: it feeds that element's output to every version check and runs
 * them, clears the clients, puts audio servers first, then builds and runs one
 * AddinLoaderOutlineAttribute per client fed with the same output. Finally it records a load log
 * entry and marks each client in sync.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
    internal abstract class ProcessContextOutlineAttribute : WorkElement
    {
        private readonly WorkElement preClearWork;
        private readonly List<WorkElement> versionCheckWork = new List<WorkElement>();
        private readonly BitmapConverterOutlineAttribute dataFormat;
        private WorkElement dataLoadWork;
        private List<ProxyClient> proxyClientsForLoad;
        private readonly List<WorkElement> loadWork = new List<WorkElement>();

        protected ProcessContextOutlineAttribute( int id, string description, List<ProxyClient> proxyClients, BitmapConverterOutlineAttribute format )
            : base( id, description )
        {
            ProxyClientsForLoad = proxyClients;
            dataFormat = format;

            foreach ( var p in ProxyClientsForLoad )
            {
                // Version checks follow the constructor's client order, because ClosePage only
                // reorders the list later.
                versionCheckWork.Add( new SymbolOptionsOutlineAttribute( this, "Check data version for " + p.Details.TagName, p, CreateDataHandler( p ) ) );
            }
            
            preClearWork = new ClearClientsWorkElement(
                this, 
                "Pre-clear all clients prior to load", 
                ProxyClientsForLoad,
                ClearWaitBehaviour.DontWaitForAsyncTasks,
                ClearDataBehaviour.ClearClientDataOnly);

        }

        private TemplateStackOutlineAttribute CreateDataHandler( ProxyClient client )
        {
            // The data format decides which handler type is made; each version check and each
            // loader gets its own new handler.
            return dataFormat == BitmapConverterOutlineAttribute.lastLog ? 
                new ConfigAttributeOutlineAttribute( client.Details ) :
                new ConnectionTableOutlineAttribute( client.Details );
        }

        protected WorkElement DataLoadWork
        {
            get => dataLoadWork;
            set => dataLoadWork = value;
        }

        protected List<ProxyClient> ProxyClientsForLoad
        {
            get => proxyClientsForLoad;
            set => proxyClientsForLoad = value;
        }

        protected void ClosePage()
        {
            versionCheckWork.ForEach( AddLoadedDataTo );
            versionCheckWork.ForEach( w => w.Run() );
            
            preClearWork.Run();
            
            // The reordering comes after the pre-clear, so the loads, the log entry and the sync
            // flags follow the new order.
            ProxyClientsForLoad = ProxyClientsForLoad.OrderByAudioServersFirst();
            

            foreach ( var p in ProxyClientsForLoad )
            {
                var s = new AddinLoaderOutlineAttribute( this, "Load proxy client " + p.Details, p, CreateDataHandler( p ) );
                // Every loader receives the whole DataLoadWork output and picks out the items for
                // its own client through its data handler.
                s.InputData.AddRange( DataLoadWork.OutputData );
                loadWork.Add( s );
            }
            
            loadWork.ForEach( w => w.Run() );

            var e = new ClientModificationLogData
            {
                ModificationType = Modification.Load,
                DataModificationTime = System.DateTime.Now,
                ModifiedClientNames = ProxyClientsForLoad.Select( p => p.Details.TagName ).ToList()
            };
            
            FeedbackData.Add( e );
            
            // Clients are flagged in sync only after every loader has run.
            ProxyClientsForLoad.ForEach( p => p.InSyncWithLoadedData = true );
        }

        private void AddLoadedDataTo( WorkElement workElement )
        {
            workElement.InputData.AddRange( DataLoadWork.OutputData );
        }
    }
}
