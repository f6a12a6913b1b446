/*
 * Exposes server notifications about domains, logical entries and global tags as ordinary .NET
 * events on this duplex callback object, which is built on the registry tree over
 * INetQueryService. Each explicit callback method wraps its arguments in an event-args object. It
 * then hands that object to a private raiser, which invokes the matching event with this object as
 * sender. On disposal the event fields are cleared before base cleanup runs.
 */
using System;
using System.Linq;
using System.ServiceModel;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Tagging;
using GlobalTag = PRIRORA.SolraLor.Tagging.GlobalTag;
using GlobalTagReference = PRIRORA.SolraLor.Tagging.GlobalTagReference;

namespace SolraLor.Remote
{
	/// <summary>
	/// With ConcurrencyMode.Multiple, callbacks may arrive on several threads at once with no lock
	/// taken, so subscribers' handlers can run concurrently and must cope with that themselves.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
	public sealed class TeltanexInfoRegistryTree:DriveSettingsRegistryTree<INetQueryService>,INetQueryServiceCallback
	{
		/// <summary>
		/// Raised from HandleDomainRegistered with the registered address as the args payload.
		/// </summary>
		public event EventHandler<RegistrationEventArgs<Address>> urlList;

		void INetQueryServiceCallback.HandleDomainRegistered(Address url)
		{
			OnDomainRegistered(new RegistrationEventArgs<Address>(url));
		}
		private void OnDomainRegistered(RegistrationEventArgs<Address> url)
		{
			// Copying the delegate to a local before the null test means a handler removed on
			// another thread between the test and the call cannot cause a NullReferenceException;
			// every raiser below follows the same pattern.
			var localCallbacks=urlList;
			if(localCallbacks!=null)
			{
				localCallbacks(this,url);
			}
		}

		public event EventHandler<RegistrationEventArgs<Address>> cancelInitialized;

		void INetQueryServiceCallback.HandleDomainToBeDeregistered(Address url)
		{
			OnDomainDeregistered(new RegistrationEventArgs<Address>(url));
		}
		private void OnDomainDeregistered(RegistrationEventArgs<Address> url)
		{
			var localCallbacks=cancelInitialized;
			if(localCallbacks!=null)
			{
				localCallbacks(this,url);
			}
		}

		public event EventHandler<NameChangedEventArgs<Address>> parentVersion;

		void INetQueryServiceCallback.HandleDomainNameChanged(Address url,string newShortId)
		{
			// The callback supplies only the new name, so string.Empty fills the old-name slot and
			// subscribers cannot learn the previous name from this event.
			OnDomainNameChanged(new NameChangedEventArgs<Address>(url,string.Empty,newShortId));
		}
		private void OnDomainNameChanged(NameChangedEventArgs<Address> url)
		{
			var localCallbacks=parentVersion;
			if(localCallbacks!=null)
			{
				localCallbacks(this,url);
			}
		}

		public event EventHandler<TagsEventArgs<Address>> userDataID;

		void INetQueryServiceCallback.HandleDomainTagsChanged(Address url,Tag[] remove,GlobalTagReference[] add)
		{
			// Removed tags come first, then added ones, in a single ITag array; for example, two
			// removals and one addition give three entries, the first two being removals, so
			// subscribers must tell them apart by runtime type. A null array makes Concat throw
			// ArgumentNullException.
			var tags=(from r in remove.Concat<ITag>(add)
					  select r).ToArray();
			OnDomainTagsChanged(new TagsEventArgs<Address>(url,tags));
		}
		private void OnDomainTagsChanged(TagsEventArgs<Address> url)
		{
			var localCallbacks=userDataID;
			if(localCallbacks!=null)
			{
				localCallbacks(this,url);
			}
		}

		public event EventHandler<IdEventArgs<Address>> categoryID;

		void INetQueryServiceCallback.HandleDomainGroupChanged(Address url)
		{
			OnDomainGroupChanged(new IdEventArgs<Address>(url));
		}
		private void OnDomainGroupChanged(IdEventArgs<Address> url)
		{
			var localCallbacks=categoryID;
			if(localCallbacks!=null)
			{
				localCallbacks(this,url);
			}
		}

		public event EventHandler<NetworkStatusEventArgs<Address>> childUrl;

		/// <summary>
		/// The network status is passed through unchanged alongside the address.
		/// </summary>
		void INetQueryServiceCallback.HandleDomainNetworkStatusChanged(Address id,NetworkStatus status)
		{
			OnDomainNetworkStatusChanged(new NetworkStatusEventArgs<Address>(id,status));
		}
		private void OnDomainNetworkStatusChanged(NetworkStatusEventArgs<Address> id)
		{
			EventHandler<NetworkStatusEventArgs<Address>> localCallbacks=childUrl;
			if(localCallbacks!=null)
			{
				localCallbacks(this,id);
			}
		}

		public event EventHandler<AliasingConfigurationEventArgs> keywordsCount;

		/// <summary>
		/// Unlike the others, this payload is a whole AliasingConfiguration rather than an address.
		/// </summary>
		void INetQueryServiceCallback.HandleDomainAliasingConfigurationChanged(AliasingConfiguration id)
		{
			OnDomainAliasingConfigurationChanged(new AliasingConfigurationEventArgs(id));
		}
		private void OnDomainAliasingConfigurationChanged(AliasingConfigurationEventArgs id)
		{
			var localCallbacks=keywordsCount;
			if(localCallbacks!=null)
			{
				localCallbacks(this,id);
			}
		}

		public event EventHandler<RegistrationEventArgs<Address>> queryCache;

		void INetQueryServiceCallback.HandleLogicalRegistered(Address id)
		{
			OnLogicalRegistered(new RegistrationEventArgs<Address>(id));
		}
		private void OnLogicalRegistered(RegistrationEventArgs<Address> id)
		{
			var localCallbacks=queryCache;
			if(localCallbacks!=null)
			{
				localCallbacks(this,id);
			}
		}

		public event EventHandler<RegistrationEventArgs<Address>> containerCollection;

		void INetQueryServiceCallback.HandleLogicalDeregistered(Address id)
		{
			OnLogicalDeregistered(new RegistrationEventArgs<Address>(id));
		}
		private void OnLogicalDeregistered(RegistrationEventArgs<Address> id)
		{
			var localCallbacks=containerCollection;
			if(localCallbacks!=null)
			{
				localCallbacks(this,id);
			}
		}

		public event EventHandler<RegistrationEventArgs<GlobalTag>> categoryEnabled;

		/// <summary>
		/// Global tag creation and destruction are reported with the tag itself, not an address.
		/// </summary>
		void INetQueryServiceCallback.HandleGlobalTagCreated(GlobalTag id)
		{
			OnGlobalTagCreated(new RegistrationEventArgs<GlobalTag>(id));
		}
		private void OnGlobalTagCreated(RegistrationEventArgs<GlobalTag> id)
		{
			var localCallbacks=categoryEnabled;
			if(localCallbacks!=null)
			{
				localCallbacks(this,id);
			}
		}

		public event EventHandler<RegistrationEventArgs<GlobalTag>> lineList;

		void INetQueryServiceCallback.HandleGlobalTagDestroyed(GlobalTag id)
		{
			OnGlobalTagDestroyed(new RegistrationEventArgs<GlobalTag>(id));
		}
		private void OnGlobalTagDestroyed(RegistrationEventArgs<GlobalTag> id)
		{
			var localCallbacks=lineList;
			if(localCallbacks!=null)
			{
				localCallbacks(this,id);
			}
		}

		/// <summary>
		/// With disposing true, all event fields are set to null so this object stops holding
		/// references to subscribers and no further events reach them.
		/// </summary>
		protected override void AllocateCommand(bool disposing)
		{
			try
			{
				if(disposing)
				{
					urlList=null;
					cancelInitialized=null;
					parentVersion=null;
					childUrl=null;
					userDataID=null;
					categoryID=null;
					keywordsCount=null;
					queryCache=null;
					containerCollection=null;
					categoryEnabled=null;
					lineList=null;
				}
			}
			finally
			{
				// Placed in finally so base cleanup runs for either value of disposing, even if
				// the try block is left by an exception.
				base.AllocateCommand(disposing);
			}
		}
	}
}
