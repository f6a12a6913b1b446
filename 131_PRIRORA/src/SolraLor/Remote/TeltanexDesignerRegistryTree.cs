/*
 * Keeps a locked, in-memory list of GlobalTag objects for a remote registry tree. The constructor
 * subscribes to the tag registry's add and remove events and then fills the list from the stub
 * through SplitStore. The event handlers, SplitStore and NavigateSolution all change the list, and
 * DisposeTemplate and the lookup read it. Every access goes through the one tagsLock, and the
 * lookup returned by ProcessSolution shares both the list and the lock.
 */
namespace SolraLor.Remote
{
    using PRIRORA.RemotingFramework;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Remote;
    using PRIRORA.SolraLor.Tagging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utils;

    public sealed class TeltanexDesignerRegistryTree : ConditionAttributeRegistryTree<INetQueryService>
    {
        /// <summary>
        /// Lazily cached in SplitStore, so every instance reuses one delegate for the stub call.
        /// </summary>
        private static Func<INetQueryService, GlobalTag[]> getGlobalTagsDelegate;
        /// <summary>
        /// Guards globalTags: reads use ConnectWindow, while changes use TestStream.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim tagsLock = new System.Threading.ReaderWriterLockSlim();
        private readonly List<GlobalTag> globalTags = new List<GlobalTag>();

        public TeltanexDesignerRegistryTree(DomainAttributeStubLoader<INetQueryService> stubLoader, TeltanexInfoRegistryTree tagRegistry) : base(stubLoader, tagRegistry)
        {
            // The handlers are attached before SplitStore runs, so the list is cleared and
            // reloaded after they are in place.
            tagRegistry.categoryEnabled += new EventHandler<RegistrationEventArgs<GlobalTag>>(OnGlobalTagAdded);
            tagRegistry.lineList += new EventHandler<RegistrationEventArgs<GlobalTag>>(OnGlobalTagRemoved);
            SplitStore();
        }

        /// <summary>
        /// Returns a snapshot copied under the lock, so later changes to the list do not show up in
        /// the returned array.
        /// </summary>
        public GlobalTag[] DisposeTemplate
        {
            get
            {
                GlobalTag[] tags;
                using (RegistryTableStubLoader.ConnectWindow(this.tagsLock))
                {
                    tags = globalTags.ToArray();
                }
                return tags;
            }
        }

        /// <summary>
        /// The lookup holds the live list and the same lock rather than a copy, so it sees tags
        /// added or removed later.
        /// </summary>
        internal ILooksUpGlobalTags ProcessSolution()
        {
            return new GlobalTagLookup(this.globalTags, this.tagsLock);
        }

        /// <summary>
        /// Clears the list and reloads it from the stub inside one locked block, so readers never
        /// see a half-filled list. A null or empty result leaves the list empty.
        /// </summary>
        protected override void SplitStore()
        {
            GlobalTag[] tags;
            using (RegistryTableStubLoader.TestStream(this.tagsLock))
            {
                this.globalTags.Clear();
                if (getGlobalTagsDelegate == null)
                {
                    getGlobalTagsDelegate = new Func<INetQueryService, GlobalTag[]>(GetGlobalTags);
                }
                tags = this.SplitStub.ConnectWindow<GlobalTag[]>(getGlobalTagsDelegate);
                if ((tags != null) && (tags.Length > 0))
                {
                    this.globalTags.AddRange(tags);
                }
            }
        }

        /// <summary>
        /// The base NavigateSolution sits in finally, so it still runs if clearing the list throws.
        /// </summary>
        protected override void NavigateSolution()
        {
            try
            {
                using (RegistryTableStubLoader.TestStream(this.tagsLock))
                {
                    this.globalTags.Clear();
                }
            }
            finally
            {
                base.NavigateSolution();
            }
        }

        private void OnGlobalTagAdded(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            using (RegistryTableStubLoader.TestStream(this.tagsLock))
            {
                // Add does not check for duplicates, so a tag announced twice appears twice.
                this.globalTags.Add(e.Item);
            }
        }

        private void OnGlobalTagRemoved(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            using (RegistryTableStubLoader.TestStream(this.tagsLock))
            {
                // List.Remove drops only the first equal entry, so one copy of a duplicated tag
                // stays behind.
                this.globalTags.Remove(e.Item);
            }
        }

        private static GlobalTag[] GetGlobalTags(INetQueryService service)
        {
            return service.GetGlobalTags();
        }

        private class GlobalTagLookup : ILooksUpGlobalTags
        {
            private readonly IList<GlobalTag> tags;
            private readonly System.Threading.ReaderWriterLockSlim tagsLock;

            public GlobalTagLookup(IList<GlobalTag> tags, System.Threading.ReaderWriterLockSlim tagsLock)
            {
                this.tags = tags;
                this.tagsLock = tagsLock;
            }

            GlobalTag ILooksUpGlobalTags.GetByUid(int uid)
            {
                GlobalTag tag;
                using (RegistryTableStubLoader.ConnectWindow(this.tagsLock))
                {
                    // Returns the first tag with a matching Uid, or null when none matches.
                    tag = this.tags.FirstOrDefault(t => t.Uid == uid);
                }
                return tag;
            }
        }
    }
}
