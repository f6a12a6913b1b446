/*
 * Wraps a tag for display and keeps one shared instance per global tag name in a static
 * dictionary, locking that dictionary around every read and write. FromTag chooses the path by the
 * tag's runtime type. A GlobalTag reuses or adds the cached instance. A GlobalTagReference only
 * looks the name up, with null as the fallback. Any other tag gets a fresh, uncached wrapper. Once
 * imports are ready, the cache is emptied when the global tags cache is invalidated, and an entry
 * is dropped when its tag is destroyed.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.RemotingFramework;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Tagging
{
    public class TagViewModel
        : ViewModel
          , ITagOrDummyTagViewModel
    {
        /// <summary>
        /// Keyed by name, so two GlobalTag objects with equal names map to the same view model.
        /// </summary>
        private static readonly Dictionary<string, TagViewModel> s_Dictionary;

        private readonly ITag m_Tag;

        static TagViewModel()
        {
            s_Dictionary = new Dictionary<string, TagViewModel>();

            //  subscribe to events that are triggered when all SolraLor libs 
            //  have been imported

            Imports.Instance.CallWhenReady(OnNetworkReady);
        }

        private TagViewModel(ITag tag)
        {
            m_Tag = tag;
        }


        /// <summary>
        /// This is reached from the static constructor, so the handlers are attached once per
        /// process and never detached.
        /// </summary>
        private static void OnNetworkReady(Container components)
        {
            components.Get<GlobalTagsCache>().Invalidated += OnCacheInvalidated;
            components.Get<NetQueryServiceCallback>().TagDestroyed += OnTagDestroyed;
        }

        private static void OnCacheInvalidated(object sender, EventArgs e)
        {
            lock (s_Dictionary)
                s_Dictionary.Clear();
        }

        /// <summary>
        /// This removes the entry by name only, so a later GlobalTag with that name gets a new
        /// instance.
        /// </summary>
        private static void OnTagDestroyed(object sender, RegistrationEventArgs<GlobalTag> e)
        {
            string tagName = e.Item.Name;

            lock (s_Dictionary)
                s_Dictionary.Remove(tagName);
        }


        internal static TagViewModel FromTag(ITag t)
        {
            var gt = t as GlobalTag;
            if (gt != null)
                return GetOrAddCachedTag(gt);

            // A reference never adds to the cache, so it resolves only after its global tag has
            // passed through GetOrAddCachedTag.
            var ref_tag = t as GlobalTagReference;
            if (ref_tag != null)
                return FindCachedTag(ref_tag.Name);

            return new TagViewModel(t);
        }

        private static TagViewModel FindCachedTag(string tagName)
        {
            lock (s_Dictionary)
                return s_Dictionary.TryGetValueOrDefault(tagName, null);
        }

        private static TagViewModel GetOrAddCachedTag(GlobalTag tag)
        {
            string name = tag.Name;

            lock (s_Dictionary)
            {
                if (!s_Dictionary.TryGetValue(name, out var result))
                    s_Dictionary[name] = result = new TagViewModel(tag);

                return result;
            }
        }


        public string Value => m_Tag.Name;
        public bool IsTopLevel => (m_Tag is GlobalTag gt) && gt.IsTopLevel;
        /// <summary>
        /// This is -1 for any tag that is not a GlobalTag.
        /// </summary>
        public int Uid => (m_Tag is GlobalTag gt) ? gt.Uid : -1;

        public override string ToString() => $"TagViewModel[UID: {Uid}" + $"Value: {Value}]";
    }
}
