/*
 * Attaches the first sync-card client found among the shared resource set and registers it with
 * the store table. If a client is already in QuoteReference at construction, it is assigned at
 * once. Otherwise the class subscribes to wrapperDisposed and assigns the first client carried by
 * an event's LoadPage, then unsubscribes. The ToggleNode setter accepts only the first non-null
 * client and, under the same lock the getter uses, registers it for the server-system and
 * stream-router sub-hosts.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes.IODevice;
using SyncCard;
using PRIRORA.UtilsLib;

#endregion

namespace LiveAudioServer
{
	[ Export( typeof ( FileListServerLayout ))]
	internal sealed class DomainCollectionServerLayout : FileListServerLayout
	{

		private static ResourceSetServerLayout ResourceSet
		{
			get
			{
				return ResourceSetServerLayout.DisconnectAspect;
			}
		}

		#region "Dependencies"

		private SyncCard.ClientAttributeServerLayout syncCardClient;
		private readonly StoreTableServerLayout storeTable;

		#endregion

		#region "References"

		/// <summary>
		/// Guards syncCardClient for both the ToggleNode getter and the setter.
		/// </summary>
		private readonly object syncRoot = new object();

		#endregion

		[ImportingConstructor]
		private DomainCollectionServerLayout([ Import ]StoreTableServerLayout storeTableLayout)
		{
			storeTable = storeTableLayout;
			AttachClient();
		}

		public ClientAttributeServerLayout ToggleNode
		{
			get
			{
				// Exit is called only when flag shows that Enter actually took the lock.
				bool flag = false;
				SyncCard.ClientAttributeServerLayout result;
				try
				{
					System.Threading.Monitor.Enter( syncRoot, ref flag );
					result = syncCardClient;
				}
				finally
				{
					if(flag)
					{
						System.Threading.Monitor.Exit( syncRoot );
					}
				}
				return result;
			}
			private set
			{
				// A null client is rejected before the lock is taken.
				if(value == null)
				{
					throw new ArgumentNullException( "value", "Non-null " + typeof(ClientAttributeServerLayout) + " expected" );
				}
				bool flag = false;
				try
				{
					System.Threading.Monitor.Enter( syncRoot, ref flag );
					// Once a client is set, later assignments return silently without registering
					// again.
					if(syncCardClient != null)
					{
						return;
					}

					syncCardClient = value;

					// Both registrations run inside the lock, so a reader cannot see the client
					// before its registrations have been made.
					syncCardClient.UncheckSelection( storeTable, PRIRORA.ConsoleIO.SubHostLookup.Instance.GetSubHost( PRIRORA.ConsoleIO.SubHostID.ServerSystemResource ) );

					syncCardClient.CleanNode( storeTable, PRIRORA.ConsoleIO.SubHostLookup.Instance.GetSubHost( PRIRORA.ConsoleIO.SubHostID.StreamRouterResource ) );
				}
				finally
				{
					if(flag)
					{
						System.Threading.Monitor.Exit( syncRoot );
					}
				}
			}
		}

		private void AttachClient()
		{
			var targetValue = ResourceSet.QuoteReference.OfType<ClientAttributeServerLayout>().FirstOrDefault();
			if(targetValue == null)
			{
				// If no client is present yet, assignment is deferred to the event handler.
				ResourceSet.wrapperDisposed += OnResourceAdded;
				return;
			}
			ToggleNode = targetValue;
		}

		private void OnResourceAdded( object sender, ResourceSetServerLayout.NetworkStreamServerLayout e)
		{
			// Events whose LoadPage is not a client are ignored, and the handler stays subscribed.
			SyncCard.ClientAttributeServerLayout effectTarget =  e.LoadPage as SyncCard.ClientAttributeServerLayout;
			if(effectTarget != null)
			{
				ToggleNode = effectTarget;
				// Unsubscribing after the first client stops later clients from reaching the
				// setter.
				ResourceSet.wrapperDisposed -= OnResourceAdded;
			}
		}

	}
}
