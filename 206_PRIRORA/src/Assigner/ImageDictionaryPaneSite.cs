/*
 * Keeps a list of proxy controls, each found or created by function hash and numbered from 101 by
 * list position, so a control index minus 101 addresses the list. Creation, lookup, reopening and
 * the listings take one lock over the list and its dictionary. The resolver passed in is named in
 * trace messages, does the final part of the info dump, and can be swapped through
 * DisconnectServer.
 */
namespace PRIRORA.Assigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    internal class ImageDictionaryPaneSite
    {
        #region Public Constants

        /// <summary>
        /// First control index: ChangeMethod adds it to the list position and DisableNode subtracts
        /// it back.
        /// </summary>
        public const int childHandler = 101;

        #endregion

        #region Static Fields

        private static readonly PRIRORA.Severity.SeverityTraceSource nameHandle =
                new PRIRORA.Severity.SeverityTraceSource("AssignerSubscriberInfo", true);

        #endregion

        #region Fields

        private global::AssignerService.ActionResolver indexHandle;

        /// <summary>
        /// Controls in creation order, so a control's position equals its index minus childHandler.
        /// </summary>
        private readonly List<IconStackPaneSite> sessionCollection = new List<IconStackPaneSite>();

        /// <summary>
        /// The same controls keyed by FunctionId.HashU64, so a repeated request reuses the existing
        /// control.
        /// </summary>
        private readonly Dictionary<ulong, IconStackPaneSite> fn2psd =
            new Dictionary<ulong, IconStackPaneSite>();

        private readonly object owner_scene_context = new object();

        #endregion
        #region Constructors

        public ImageDictionaryPaneSite(global::AssignerService.ActionResolver assigner)
        {
            this.indexHandle = assigner;
        }

        #endregion

        #region Public Properties

        public global::AssignerService.ActionResolver AttachAssistant
        {
            get
            {
                return this.indexHandle;
            }
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Replaces the resolver without taking the lock; later traces and AttachAssistant see the
        /// new one.
        /// </summary>
        internal void DisconnectServer(global::AssignerService.ActionResolver assigner)
        {
            this.indexHandle = assigner;
        }
        /// <summary>
        /// With no value, prints every control; with a value, prints only controls whose Id.Regular
        /// equals it.
        /// </summary>
        public void AttachContext(int? regular)
        {
            lock (this.owner_scene_context)
            {
                Console.WriteLine("Showing proxy controls with regular \"{0}\"", regular);
                Console.WriteLine();

                foreach (IconStackPaneSite psd in this.sessionCollection)
                {
                    if (!regular.HasValue)
                    {
                        Console.WriteLine("{0}", psd);
                        Console.WriteLine("{0}", psd.ClearPackage());
                    }
                    else if (psd.Id.Regular == regular.Value)
                    {
                        psd.Show("  ");
                        Console.WriteLine();
                    }
                }
            }
        }
        /// <summary>
        /// Lists only the controls for which AllocateXmlFile returns true.
        /// </summary>
        public void CloseConfig()
        {
            lock (this.owner_scene_context)
            {
                Console.WriteLine("Listing bad proxy controls with NULL or failed TX display data:");
                foreach (IconStackPaneSite psd in this.sessionCollection)
                {
                    if (psd.AllocateXmlFile())
                    {
                        Console.WriteLine("{0}", psd);
                        Console.WriteLine("{0}", psd.ClearPackage());
                    }
                }
            }
        }
        /// <summary>
        /// Converts a control index back to a list slot; for example, 103 becomes slot 2. Indices
        /// below 101 or past the end return null, and the trace shows the already-reduced value, so
        /// 100 is logged as -1.
        /// </summary>
        public IconStackPaneSite DisableNode(int psdIndex)
        {
            IconStackPaneSite e;

            lock (this.owner_scene_context)
            {
                psdIndex -= ImageDictionaryPaneSite.childHandler;

                if ((psdIndex >= 0) && ( psdIndex < this.sessionCollection.Count))
                {
                    e = this.sessionCollection[psdIndex];
                }
                else
                {
                    nameHandle.TraceEvent(TraceEventType.Error,
                                               0,
                                               "Cannot find proxy control for client {0}({1}) control handle {2}",
                                               this.indexHandle.ChangeMethod,
                                               this.indexHandle.DisableNode,
                                               psdIndex);

                    e = null;
                }
            }

            return e;
        }

        #endregion

        /// <summary>
        /// Returns the existing control for id after calling OpenAspect on it, with psdIndex set
        /// from its NavigateReference. Otherwise it creates one numbered Count + 101 (for example,
        /// 103 when two exist) and registers it in both collections. serverPsIde is only passed to
        /// a new control's constructor and is ignored on a hit.
        /// </summary>
        public IconStackPaneSite ChangeMethod(FunctionId id, int serverPsIde, out int psdIndex)
        {
            IconStackPaneSite psd;

            lock (this.owner_scene_context)
            {
                this.fn2psd.TryGetValue(id.HashU64, out psd);

                if (psd != null)
                {
                    psd.OpenAspect();
                    nameHandle.TraceEvent(TraceEventType.Verbose,
                                               0,
                                               "Reconnect to existing proxy control for client {0}({1}) function {2}",
                                               this.indexHandle.ChangeMethod,
                                               this.indexHandle.DisableNode,
                                               id);
                    psdIndex = psd.NavigateReference;
                    return psd;
                }

                psdIndex = this.sessionCollection.Count + ImageDictionaryPaneSite.childHandler;

                psd = new IconStackPaneSite(id.Name, id.Regularity, id.Regular, id.Index,
                                         psdIndex, serverPsIde, this);
                this.sessionCollection.Add(psd);
                this.fn2psd.Add(id.HashU64, psd);
            }

            return psd;
        }
        /// <summary>
        /// Calls OpenAspect on every control under the lock.
        /// </summary>
        internal void FindDockingPane()
        {
            lock (this.owner_scene_context)
            {
                foreach (IconStackPaneSite psd in this.sessionCollection)
                {
                    psd.OpenAspect();
                }
            }
        }
        /// <summary>
        /// Reads the list count without the lock before handing the rest of the dump to the
        /// resolver.
        /// </summary>
        public void CleanTextFile()
        {
            Console.WriteLine("    Proxy control list length [{0}]", this.sessionCollection.Count);
            Console.WriteLine("    Info on AssignerServiceSubscriberInfo:");
            this.indexHandle.IncreasePane();
        }
    }
}
