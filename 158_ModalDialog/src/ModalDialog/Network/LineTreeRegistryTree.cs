/*
 * Keeps this process's modal dialogs in step with other processes through the relay service. On
 * each connect the client subscribes and queues a full send of its local dialogs, and later
 * changes queue further sends, each with a rising sequence number. Lists that arrive through the
 * callback are filtered by display scope and replace the remote set. The dialog to show comes from
 * the local dialogs first and then from the remote ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace ModalDialog.Network
{
  public class LineTreeRegistryTree : StoreAttributeRegistryTree, IModalDialogServiceCallback
  {

    public LineTreeRegistryTree( AddinInvokerRegistryTree invoker, ComponentType componentType )
      : base( invoker )
    {
      // Identity is the component type, the main MAC address and a fresh Guid, so two instances on
      // one machine share a MAC but still count as different sources.
      this.IdentData = new ClientIdentification( componentType,
                                          Singleton<HostNetworkInfo>.Instance.GetMainMacAddress(),
                                          Guid.NewGuid() );
      this.isServer = componentType == ComponentType.Server;

      this.sendQueue = new Utils.ReferenceConverterStubLoader( componentType + " Modal Dialog Manager Send Requests",
          LineTreeRegistryTree.urlList, ThreadPriority.Normal );
      // The relay connection uses the audio server type from ConnectionUtilities rather than
      // componentType, which only names the queue and sets isServer.
      networkClient = new ActivitySiteRegistryTree( this, ConnectionUtilities.MyAudioServerType() );
      networkClient.ManagedClient.ConnectionStateHasChanged += this.OnClientConnectionStateChanged;
    }

    #region IModalDialogServiceCallback Members

    void IModalDialogServiceCallback.ReturnDialogs( DialogListData dialogList )
    {
      LineTreeRegistryTree.urlList.TraceEvent( TraceEventType.Information, 0, "ReturnDialogs called with {0}", dialogList.ToString() );
      // Lists whose SourceId is this client's Guid are its own updates coming back and are
      // ignored.
      if ( dialogList.SourceId != this.IdentData.ClientGuid )
      {
        this.HandleRemoteDialogs( dialogList );
      }
    }

    void IModalDialogServiceCallback.ReturnResponse( DialogResponseData response )
    {
      this.DeleteToolbox( response );
    }

    #endregion

    #region Private Methods

    private void QueueSendDialogs()
    {
      // SendDialogs is not called directly here; it is passed to sendQueue, so the send runs from
      // that queue.
      this.sendQueue.UnregisterEditor( this.SendDialogs );
    }

    private void SendDialogsToServer( DialogListData dialogList )
    {

        var tempClient = networkClient.ManagedClient;
        // Locks the managed client, checks the connection, then takes ClientLock around the call,
        // the same order every outgoing call here uses. A failure is only traced and the update is
        // not retried; the next connect sends the full list again.
        lock ( tempClient )
      {
        if ( networkClient.ManagedClient.Connected() )
        {
          try
          {
              var tempIndex = networkClient.ManagedClient.ClientLock;
              lock ( tempIndex )
            {
              networkClient.ManagedClient.Client.UpdateDialogs( this.IdentData, dialogList );
            }
          }
          catch ( Exception ex )
          {
            LineTreeRegistryTree.urlList.TraceEvent( TraceEventType.Information, 0, "SendDialogsToServer encountered WCF exception {0}", ex.Message );
          }
        }
      }
    }

    private void SendDialogResponseToServer( DialogResponseData response )
    {

        var tempClient = networkClient.ManagedClient;
        lock ( tempClient )
      {
        // Same locking and error handling as SendDialogsToServer; the response is dropped if the
        // client is not connected at that moment.
        if ( networkClient.ManagedClient.Connected() )
        {
          try
          {
              var tempIndex = networkClient.ManagedClient.ClientLock;
              lock ( tempIndex )
            {
              networkClient.ManagedClient.Client.DialogResponse( this.IdentData, response );
            }
          }
          catch ( Exception ex )
          {
            LineTreeRegistryTree.urlList.TraceEvent( TraceEventType.Information, 0, "SendDialogResponseToServer encountered WCF exception {0}", ex.Message );
          }
        }
      }
    }


    private void HandleRemoteDialogs( DialogListData dialogList )
    {
        lock ( this.Lock )
      {
        // The remote set is replaced, not merged, so each received list must be complete.
        this.rxSequenceNumber = dialogList.SeqNo;
        LineTreeRegistryTree.urlList.TraceEvent( TraceEventType.Information, 0, "HandleRemoteDialogs with seq no {0}", dialogList.SeqNo );
        this.remoteDialogs.Clear();
        foreach ( DialogData item in dialogList.Dialogs )
        {
          if ( item.SourceId != this.IdentData.ClientGuid )
          {
            // Kept only if from another client, Local scope only if created on this MAC, Selected
            // scope only if this MAC is listed, and Admin target only on a server. Example: a
            // Local dialog made on another machine is dropped even though it arrived.
            if ( item.DialogDisplayScope != NetworkDisplayScope.Local || item.CreationMacAddress == this.IdentData.MacAddr )
            {
              if ( item.DialogDisplayScope != NetworkDisplayScope.Selected || item.MacAddressList.Contains( this.IdentData.MacAddr ) )
              {
                if ( item.DialogDisplayTarget != AppDisplayScope.Admin || this.isServer )
                {
                  this.remoteDialogs.Add( item );
                }
              }
            }
          }
        }
        this.AttachConfig();
      }
    }

    private void OnClientConnectionStateChanged( object sender, ConnectionStateChangedEventArgs e )
    {
      bool tempAccess = false;
        var tempClient = networkClient.ManagedClient;
        lock ( tempClient )
      {
        try
        {
          if ( networkClient.ManagedClient.Connected() )
          {
              var tempIndex = networkClient.ManagedClient.ClientLock;
              lock ( tempIndex )
            {
              // Subscribing runs on every change to connected, so a reconnect registers with the
              // relay again.
              networkClient.ManagedClient.Client.Subscribe( this.IdentData );
            }
            tempAccess = true;
          }
          else
          {
            // On disconnect an empty list clears the remote dialogs and resets rxSequenceNumber to
            // 0, so dialogs from other machines stop showing.
            this.HandleRemoteDialogs( new DialogListData( Guid.Empty, 0, new List<DialogData>() ) );
          }
        }
        catch ( Exception ex )
        {
          LineTreeRegistryTree.urlList.TraceEvent( TraceEventType.Error, 0, "OnClientConnectionStateChanged: Exception {0}", ex );
        }
      }
      // The send is queued after the client lock is released, under this.Lock, so the relay
      // receives this client's full local list right after subscribing.
      if ( tempAccess )
      {
          lock ( this.Lock )
        {
          this.QueueSendDialogs();
        }
      }
    }

    #region Overrides of StoreAttributeRegistryTree

    protected override void ResolveDockingPane()
    {
      // Refreshes through AttachConfig, then queues a full send of the local list.
      this.AttachConfig();
      this.QueueSendDialogs();
    }

    protected override FormLoaderRegistryTree CheckMenuItem( DialogData dialog )
    {
      // Buttons are hidden only when the dialog was created on another MAC and its button scope is
      // Local.
      bool tempCheck = this.IdentData.MacAddr != dialog.CreationMacAddress && dialog.ButtonDisplayScope == NetworkDisplayScope.Local;
      FormLoaderRegistryTree tempScope = new FormLoaderRegistryTree( dialog );
      tempScope.HideButtons = tempCheck;
      return tempScope;
    }

    protected override DialogData HideMethod()
    {
      DialogData tempData = null;
      // Local dialogs take precedence; the remote list is consulted only when PublishDockingPane
      // returns null for the local one.
      tempData = this.PublishDockingPane( this.ListMemory() );
      if ( tempData == null )
      {
        tempData = this.PublishDockingPane( this.remoteDialogs );
      }
      LineTreeRegistryTree.urlList.TraceEvent( TraceEventType.Information, 0, "GetCurrentDialogToDisplay returns dialog {0}",
          ( tempData == null ) ? "NULL" : tempData.ToString() );
      return tempData;
    }

    protected override void ExtractBuilder( object sender, DeviceOptionsRegistryTree e )
    {
      LineTreeRegistryTree.urlList.TraceEvent( TraceEventType.Information, 0, "DisplayOnResponseCallback with type {0} from {1}",
          e.ResponseData.Type, e.ResponseData.DialogId );
      // The response is forwarded only when DeleteToolbox returns false; the queued lambda
      // captures e.ResponseData for the later send.
      var tempCheck = this.DeleteToolbox( e.ResponseData );
      if ( !tempCheck )
      {
        this.sendQueue.UnregisterEditor( () => this.SendDialogResponseToServer( e.ResponseData ) );
      }
    }

    public override void DisposeDirectory()
    {
      this.networkClient.ManagedClient.Show( "MDM Network Client: " );
      Console.WriteLine( "" );
      // Both lists are printed under this.Lock so they cannot change mid-print.
      lock ( this.Lock )
      {
        Console.WriteLine( "{0} Local dialogs:", this.SelectMenu.Count );
        foreach ( var item in this.SelectMenu )
        {
          Console.WriteLine( "LOCAL: {0} {1}", item.Item1, item.Item2 );
        }
        Console.WriteLine( "{0} Remote dialogs:", this.remoteDialogs.Count );
        foreach ( var item in this.remoteDialogs )
        {
          Console.WriteLine( "REMOTE: {0}", item );
        }
        // txSequenceNumber holds the next number to use, so minus one is the last sent; before any
        // send this prints -1.
        Console.WriteLine( "Last tx sequence number={0}, last rx sequence number={1}", this.txSequenceNumber - 1, this.rxSequenceNumber );
      }
    }

    #endregion

    private void SendDialogs()
    {
      Guid tempLong = this.IdentData.ClientGuid;
      // Post-increment: the first list sent carries 0, the next 1, and each send carries the full
      // local list.
      int tempData = this.txSequenceNumber++;
      this.SendDialogsToServer( new DialogListData( tempLong, tempData, this.ListMemory() ) );
    }

    #region Private property methods

    private readonly bool isServer;
    private int txSequenceNumber;
    private int rxSequenceNumber;
    private readonly List<DialogData> remoteDialogs = new List<DialogData>();
    private readonly ActivitySiteRegistryTree networkClient;
    private readonly Utils.ReferenceConverterStubLoader sendQueue;

    #endregion

    #endregion
  }
}
