/*
 * Batch processors for session events: each subclass takes from a mixed batch only the objects of
 * its own event type and, if any are present, acts on the session. ToolbarSettingsRegistryTree
 * holds the trace source and a type name for messages, and PageInfoRegistryTree does the type
 * filtering. The two sealed classes handle domain grouping and address layer events. Each traces a
 * start and a stop around the session's SaveRegistryAndTestStream, using only the count of matched
 * events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    using SolraLor;
    using SolraLor.Groups;
    using Utils;


    internal abstract class ToolbarSettingsRegistryTree : OutlineContextStubLoader
    {
        private readonly TraceSource urlID;
        internal TraceSource filterHandle { get { return urlID; } }
        /// <summary>
        /// The runtime type name, so trace lines name the concrete processor rather than the base.
        /// </summary>
        protected string AttachDomainAndTestStream { get { return GetType().Name; } }

        protected ToolbarSettingsRegistryTree(TraceSource urlList)
        {
            urlID = urlList;
        }

        //// Public interface ////


        public abstract void AllocateNodeAndTestStream(IEnumerable<Object> urlList, AssistantHelperRegistryTree cancelInitialized);
    }



    internal abstract class PageInfoRegistryTree<urlList> : ToolbarSettingsRegistryTree
    {
        protected PageInfoRegistryTree(TraceSource c)
            : base(c)
        { }


        //// Public interface ////

        public override void AllocateNodeAndTestStream(IEnumerable<Object> c, AssistantHelperRegistryTree cancelInitialized)
        {
            // OfType keeps the matching items and drops nulls, and with no match the subclass is
            // never called. Example: a batch of five objects holding two DomainGroupingEventArgs
            // reaches EditorStackRegistryTree as an array of two.
            var selectSerializedStore = c.OfType<urlList>().ToArray();
            if (selectSerializedStore.Length > 0)
                FormatQueueAndTestStream(selectSerializedStore, cancelInitialized);
        }
        //// Inheritance interface ////

        protected abstract void FormatQueueAndTestStream(urlList[] p0, AssistantHelperRegistryTree cancelInitialized);
    }




    internal sealed class EditorStackRegistryTree : PageInfoRegistryTree<DomainGroupingEventArgs>
    {
        public EditorStackRegistryTree(TraceSource urlList)
            : base(urlList)
        { }

        protected override void FormatQueueAndTestStream(DomainGroupingEventArgs[] urlList, AssistantHelperRegistryTree cancelInitialized)
        {
            filterHandle.TraceEvent(TraceEventType.Start, 0, "{0}.Process(count: {1})", AttachDomainAndTestStream, urlList.Length);
            try
            {
                // The session call takes no event data; the batch affects only the trace count.
                cancelInitialized.SaveRegistryAndTestStream();

            }
            finally
            {
                // Logged in finally so every Start is paired with a Stop even if the session call
                // throws.
                filterHandle.TraceEvent(TraceEventType.Stop, 0, "{0}.Process(count: {1})", AttachDomainAndTestStream, urlList.Length);
            }
        }
    }






    internal sealed class ProcessOptionsRegistryTree : PageInfoRegistryTree<LayersEventArgs<Address>>
    {
        public ProcessOptionsRegistryTree(TraceSource urlList)
            : base(urlList)
        { }

        protected override void FormatQueueAndTestStream(LayersEventArgs<Address>[] urlList, AssistantHelperRegistryTree cancelInitialized)
        {
            filterHandle.TraceEvent(TraceEventType.Start, 0, "{0}.Process(count: {1})", AttachDomainAndTestStream, urlList.Length);
            try
            {
                cancelInitialized.SaveRegistryAndTestStream();

            }
            finally
            {
                filterHandle.TraceEvent(TraceEventType.Stop, 0, "{0}.Process(count: {1})", AttachDomainAndTestStream, urlList.Length);
            }
        }
    }

}
