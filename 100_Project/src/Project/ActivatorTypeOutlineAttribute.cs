/*
 * Base for work elements that act on one proxy client: it queries that client's item status and
 * turns item lists into client work elements aimed at the client's tag name. ProcessIcon runs its
 * status request at once and returns a filtered list, while PublishSelection only builds elements
 * and leaves running them to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal abstract class ActivatorTypeOutlineAttribute : WorkElement
    {
        private ProxyClient proxy;

        protected ActivatorTypeOutlineAttribute(WorkElement parent, string description, ProxyClient client) : 
            base(parent, description)
        {
            Proxy = client;
        }

        protected ProxyClient Proxy
        {
            get => proxy;
            set => proxy = value;
        }

        /// <summary>
        /// Builds one wait-for-load-completion element per item, in input order, without running
        /// any of them; an empty input gives an empty list.
        /// </summary>
        protected IEnumerable<ClientWorkElement> PublishSelection( IEnumerable<ProjectItemStatusData> items)
        {
            List<ClientWorkElement> publishElements = new List<ClientWorkElement>();
            foreach ( ProjectItemStatusData item in items )
            {
                WaitForLoadCompletionWorkRequest wfl = new WaitForLoadCompletionWorkRequest( item.ItemName, Proxy.Details.TagName );
                publishElements.Add( new ClientWorkElement( this, Proxy, wfl ) );
            }
            return publishElements;
        }

        protected List<ProjectItemStatusData> ProcessIcon()
        {
            ClientWorkElement getItems =
                new ClientWorkElement( this, Proxy, new GetItemsStatusWorkRequest( Proxy.Details.TagName, ItemsGetMode.NoMergeRequests ) );
            getItems.Run();

            // Cue items are dropped, and any output entry that is not item status data is skipped
            // by OfType.
            return getItems.OutputData
                .OfType<ProjectItemStatusData>()
                .Where( item => item.ItemType != ProjectItemType.Cue )
                .ToList();
        }
    }
}
