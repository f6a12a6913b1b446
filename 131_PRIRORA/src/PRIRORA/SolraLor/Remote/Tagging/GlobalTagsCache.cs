/*
 * Holds the global tags loaded from the net query service at construction and on resync. It adds
 * or removes single tags as creation and destruction notifications arrive. A ReaderWriterLockSlim
 * guards the list, and Tags returns a copy taken under the read lock. Lookups made by CreateLookup
 * read the same list under the same lock.
 */
namespace PRIRORA.SolraLor.Remote.Tagging
{
	using PRIRORA.SolraLor.Tagging;
	using PRIRORA.RemotingFramework;
	using PRIRORA.UtilsLib;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	public sealed class GlobalTagsCache : ServerDataCache<INetQueryService>
	{
		private readonly ReaderWriterLockSlim _tagsLock = new ReaderWriterLockSlim();

		private readonly List<GlobalTag> _tags = new List<GlobalTag>();

		public GlobalTagsCache(IAccessesService<INetQueryService> netQueryServiceAccessor, NetQueryServiceCallback netQueryServiceCallback)
			: base(netQueryServiceAccessor, netQueryServiceCallback)
		{
			// Handlers are attached before the initial load, so notifications that arrive during
			// the load are not missed.
			netQueryServiceCallback.TagCreated += HandleTagCreated;
			netQueryServiceCallback.TagDestroyed += HandleTagDestroyed;

			SyncCacheWithService();
		}

		protected override void SyncCacheWithService()
		{
			using (_tagsLock.Write())
			{
				_tags.Clear();
				GlobalTag[] tags = ServiceAccessor.AccessService(netQueryService => netQueryService.GetGlobalTags());
				if (tags != null)
				{
					if (tags.Length > 0)
					{
						_tags.AddRange(tags);
					}
				}
			}
		}

		protected override void InvalidateCachedData()
		{
			try
			{
				// Prudent thread-safety as a queued service call could be de-queued
				// at any time.
				using (_tagsLock.Write())
				{
					_tags.Clear();
				}
			}
			finally
			{
				base.InvalidateCachedData();
			}
		}

		public GlobalTag[] Tags
		{
			get
			{
				using (_tagsLock.Read())
				{
					return _tags.ToArray();
				}
			}
		}

		internal ILooksUpGlobalTags CreateLookup()
		{
			// The lookup holds the live list and lock, not a copy, so it sees current tags and
			// stays valid across resyncs.
			return new GlobalTagsLookup(_tags, _tagsLock);
		}

		private class GlobalTagsLookup : ILooksUpGlobalTags
		{
			private readonly IList<GlobalTag> _tags;
			private readonly ReaderWriterLockSlim _tagsLock;

			public GlobalTagsLookup(IList<GlobalTag> tags, ReaderWriterLockSlim tagsLock)
			{
				_tags = tags;
				_tagsLock = tagsLock;
			}

			GlobalTag ILooksUpGlobalTags.GetByUid(Int32 uid)
			{
				using (_tagsLock.Read())
				{
					// Returns the first tag with the given uid, or default(GlobalTag) when none
					// matches.
					return _tags.FirstOrDefault(tag => tag.Uid == uid);
				}
			}
		}

		private void HandleTagCreated(Object sender, RegistrationEventArgs<GlobalTag> e)
		{
			using (_tagsLock.Write())
			{
				_tags.Add(e.Item);
			}
		}

		private void HandleTagDestroyed(Object sender, RegistrationEventArgs<GlobalTag> e)
		{
			using (_tagsLock.Write())
			{
				// List.Remove uses the tag's equality and removes only the first match. A tag that
				// is not in the list is ignored.
				_tags.Remove(e.Item);
			}
		}
	}
}
