/*
 * Keeps an observable master list of tag view models in step with the remote tag services. When
 * imports are ready, it subscribes to the query callback's subscription, create, destroy and
 * reorder events and to the cache's invalidation, then loads at once if the query service is
 * registered. Every change event reloads the whole list: LoadTags maps the remote global tags
 * through TagViewModel.FromTag and syncs the collection inside UpdateUI, while invalidation clears
 * it instead. Create, delete, move and sort only send requests to the tag factory service and
 * never touch the list themselves. Dispose detaches every handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.RemotingFramework;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Tagging
{
    public class TaggingContextViewModel
        : ViewModel
    {
        private readonly ObservableCollection<TagViewModel> masterTags = new ObservableCollection<TagViewModel>();
        private NetQueryServiceCallback serviceCallback;
        private GlobalTagsCache cache;
        /// <summary>
        /// Only GetUserTags reads this, under a lock on the dictionary itself, and it returns null
        /// for a number with no entry.
        /// </summary>
        private readonly Dictionary<int, ObservableCollection<TagViewModel>> syncObject = new Dictionary<int, ObservableCollection<TagViewModel>>();

        public TaggingContextViewModel()
        {
            CreateCommands();

            //  subscribe to events that are triggered when the Network 
            //  becomes ready or stops being ready

            Imports.Instance.CallWhenReady(OnNetworkReady);
        }

        /// <summary>
        /// The callback and the cache are checked independently, so either set of subscriptions can
        /// be skipped on its own.
        /// </summary>
        private void OnNetworkReady(Container components)
        {
            var callback = components.Get<NetQueryServiceCallback>();

            if (callback != null)
            {
                serviceCallback = callback;

                // Each handler added here is removed in Unsubscribe; keep the
                // two lists identical so a disposed view model is not kept alive by the callback.
                serviceCallback.SubscriptionStateChanged += OnSubscriptionStateChanged;
                serviceCallback.TagCreated += OnTagCreated;
                serviceCallback.TagDestroyed += OnTagDestroyed;
                serviceCallback.TagsReordered += OnTagsReordered;
            }


            var iCache = components.Get<GlobalTagsCache>();

            if (iCache != null)
            {
                cache = iCache;
                cache.Invalidated += OnCacheInvalidated;
            }


            // Without a registered query service, the list stays empty until a callback event
            // triggers ReloadTags.
            if (components.Contains<INetQueryService>())
                ReloadTags();
        }

        private void Unsubscribe()
        {
            if (serviceCallback != null)
            {
                serviceCallback.SubscriptionStateChanged -= OnSubscriptionStateChanged;
                serviceCallback.TagCreated -= OnTagCreated;
                serviceCallback.TagDestroyed -= OnTagDestroyed;
                serviceCallback.TagsReordered -= OnTagsReordered;
            }

            if (cache != null)
            {
                cache.Invalidated -= OnCacheInvalidated;
            }
        }


        public ObservableCollection<TagViewModel> MasterTagList => masterTags;

        /// <summary>
        /// This builds a new list on each get, so callers can change it without affecting
        /// masterTags.
        /// </summary>
        public List<string> MasterTagListNames
        {
            get
            {
                var newMasterTags = new List<string>(masterTags.Count);
                newMasterTags.AddRange(masterTags.Select(xx=>xx.Value));

                return newMasterTags;
            }
        }


        public ObservableCollection<TagViewModel> GetUserTags(int number)
        {
            lock (syncObject)
            {
                return syncObject.TryGetValue(number, out var tags) ? tags : null;
            }
        }


        public ICommand CreateTagCommand { get; private set; }
        public ICommand DeleteTagCommand { get; private set; }

        public Task CreateTagAsync(string name, bool isTopLevel) =>
            Imports.Instance.AccessServiceAsync<ITagFactoryService>(s => s.CreateGlobalTag(name, isTopLevel));

        public Task DeleteTagAsync(string name) =>
            Imports.Instance.AccessServiceAsync<ITagFactoryService>(s => s.DeleteGlobalTag(name));

        public Task MoveTagAsync(string name, int newIndex) =>
            Imports.Instance.AccessServiceAsync<ITagFactoryService>(s => s.MoveGlobalTag(name, newIndex));

        public Task SortTagsAsync(bool orderTopLevelTags, bool orderGeneralLevelTags) =>
            Imports.Instance.AccessServiceAsync<ITagFactoryService>(s =>
                s.SortGlobalTags(orderTopLevelTags, orderGeneralLevelTags));


        /// <summary>
        /// This runs LoadTags with the query service, which rebuilds the full list instead of
        /// applying the single change that raised the event.
        /// </summary>
        private void ReloadTags() =>
            Imports.Instance.AccessService<INetQueryService>(LoadTags);

        private void ClearTags()
        {
            UpdateUI(ClearMasterTags, false);
        }

        private void CreateCommands()
        {
            CreateTagCommand = new SimpleCommand 
                { ExecuteDelegate = ExecuteCreateTag };
            DeleteTagCommand = new SimpleCommand
                { ExecuteDelegate = ExecuteDeleteTag };
        }

        private void OnCacheInvalidated(object sender, EventArgs e) => ClearTags();

        /// <summary>
        /// Only gaining a subscription reloads; losing it leaves the current list in place.
        /// </summary>
        private void OnSubscriptionStateChanged(object sender, EventArgs e)
        {
            if (((NetQueryServiceCallback)sender).IsSubscribed)
                ReloadTags();
        }

        private void OnTagCreated(object sender, RegistrationEventArgs<GlobalTag> e) => ReloadTags();

        private void OnTagDestroyed(object sender, RegistrationEventArgs<GlobalTag> e) => ReloadTags();

        private void OnTagsReordered(object sender, EventArgs e) => ReloadTags();

        /// <summary>
        /// Handlers are removed only on explicit disposal, and base.Dispose runs in the finally
        /// block even if Unsubscribe throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    Unsubscribe();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void LoadTags(INetQueryService s)
        {
            // ToArray materialises the remote tags here, so the UI lambda syncs a fixed snapshot
            // rather than re-running the query.
            var tags = s.GetGlobalTags().Select(TagViewModel.FromTag).ToArray();
            UpdateUI(() => MasterTagList.Sync(tags), false);
        }

        private void ClearMasterTags() => masterTags.Clear();

        /// <summary>
        /// The command parameter must be the tag name as a string. Tags created this way are never
        /// top-level, and the returned task is not awaited.
        /// </summary>
        private void ExecuteCreateTag(object value) => CreateTagAsync((string)value, false);

        private void ExecuteDeleteTag(object value) => DeleteTagAsync((string)value);
    }
}
